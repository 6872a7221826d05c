// Stands in for the Spine runtime (namespace Spine): no skeleton data; tracks run on the clock for a fixed length and fire End, never Spine events.
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    public class AnimationState
    {
        public delegate void StartEndDelegate(AnimationState state, int trackIndex);
        public delegate void EventDelegate(AnimationState state, int trackIndex, Event e);
        public event StartEndDelegate End;
        public event EventDelegate Event;
        public float TimeScale = 1f;
        public AnimationStateData Data = new AnimationStateData();
        readonly List<TrackEntry> tracks = new List<TrackEntry>();

        public TrackEntry GetCurrent(int trackIndex) => trackIndex < tracks.Count ? tracks[trackIndex] : null;

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var entry = new TrackEntry(animationName, loop);
            SetCurrent(trackIndex, entry);
            return entry;
        }

        // Queued after the last entry of the track; a delay <= 0 counts from the end of the one before.
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            var entry = new TrackEntry(animationName, loop);
            TrackEntry last = GetCurrent(trackIndex);
            if (last == null) { SetCurrent(trackIndex, entry); return entry; }
            while (last.next != null) last = last.next;
            last.next = entry;
            entry.delay = delay <= 0 ? delay + last.EndTime : delay;
            return entry;
        }

        public void ClearTrack(int trackIndex)
        {
            TrackEntry current = GetCurrent(trackIndex);
            if (current == null || current.ended) return;
            current.ended = true; // an End handler may set the track again: the entry ends once and the new one stays
            current.OnEnd(this, trackIndex);
            End?.Invoke(this, trackIndex);
            if (tracks[trackIndex] == current) tracks[trackIndex] = null;
        }

        public void ClearTracks() { for (int i = 0; i < tracks.Count; i++) ClearTrack(i); }

        void SetCurrent(int index, TrackEntry entry)
        {
            ClearTrack(index);
            while (tracks.Count <= index) tracks.Add(null);
            tracks[index] = entry;
        }

        // Advances every track; a finished entry gives way to the queued one, or ends when none is queued and it does not loop.
        public void Update(float delta)
        {
            delta *= TimeScale;
            for (int i = 0; i < tracks.Count; i++)
            {
                TrackEntry current = tracks[i];
                if (current == null) continue;
                current.LastTime = current.Time;
                current.Time += delta;
                TrackEntry next = current.next;
                if (next != null)
                {
                    next.Time = current.Time - next.delay;
                    if (next.Time >= 0) SetCurrent(i, next);
                }
                else if (!current.Loop && current.Time >= current.EndTime) ClearTrack(i);
            }
        }
    }

    public class TrackEntry
    {
        public event AnimationState.StartEndDelegate End;
        public Animation Animation;
        internal bool Loop;
        public float Time, LastTime = -1f;
        public float EndTime => Animation.Duration;
        internal TrackEntry next;
        internal float delay;
        internal bool ended;

        internal TrackEntry(string name, bool loop) { Animation = new Animation(name); Loop = loop; }
        internal void OnEnd(AnimationState state, int index) => End?.Invoke(state, index);
    }

    public class Animation
    {
        public string name;
        public string Name => name;
        // No Spine data here: each animation lasts 1 s, except Walking, whose caller (Pet.WalkingPlay) counts on 3 s.
        public float Duration => name == "Walking" ? 3f : 1f;
        public List<Timeline> Timelines = new List<Timeline>();
        public Animation(string name) { this.name = name; }
    }

    public interface Timeline { }
    public class EventTimeline : Timeline { public Event[] Events = new Event[0]; }

    public class AnimationStateData { public SkeletonData SkeletonData = new SkeletonData(); }

    public class SkeletonData
    {
        public List<Animation> Animations = new List<Animation>();
        public int FindSlotIndex(string slotName) => -1;
    }

    public class Skeleton
    {
        public SkeletonData data = new SkeletonData();
        public float r = 1f, g = 1f, b = 1f, a = 1f;
        public void SetSkin(string skinName) { }
        public Attachment GetAttachment(int slotIndex, string attachmentName) => null;
        public Color GetColor() => new Color(r, g, b, a);
    }

    public class Attachment { }

    public class EventData
    {
        public string Name;
        public EventData(string name) { Name = name; }
    }

    public class Event
    {
        public EventData Data;
        public int Int;
        public float Float;
        public string String;
        public Event(EventData data) { Data = data; }
    }
}
