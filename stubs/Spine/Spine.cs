// Stands in for the Spine runtime (namespace Spine): tracks run on the clock and fire the events their skeleton data (Spine's JSON export,
// animations' events only) holds, then End; an animation the data lacks lasts a fixed length and fires no events.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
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
            var entry = new TrackEntry(Find(animationName), loop);
            SetCurrent(trackIndex, entry);
            return entry;
        }

        // Queued after the last entry of the track; a delay <= 0 counts from the end of the one before.
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            var entry = new TrackEntry(Find(animationName), loop);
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

        Animation Find(string name) => Data.SkeletonData.Animations.Find(a => a.name == name) ?? new Animation(name);

        public void ClearTracks() { for (int i = 0; i < tracks.Count; i++) ClearTrack(i); }

        void SetCurrent(int index, TrackEntry entry)
        {
            ClearTrack(index);
            while (tracks.Count <= index) tracks.Add(null);
            tracks[index] = entry;
        }

        // Advances every track, firing the events since its last update (a Time set ahead fires those it passes, as Spine does; setting LastTime too
        // passes them silently); a finished entry gives way to the queued one, or ends when none is queued and it does not loop.
        public void Update(float delta)
        {
            delta *= TimeScale;
            for (int i = 0; i < tracks.Count; i++)
            {
                TrackEntry current = tracks[i];
                if (current == null) continue;
                current.Time += delta;
                foreach (EventTimeline line in current.Animation.Timelines.OfType<EventTimeline>())
                    foreach (Event e in line.Events)
                        if (e.Time > current.LastTime && e.Time <= current.Time && tracks[i] == current) Event?.Invoke(this, i, e);
                current.LastTime = current.Time;
                if (tracks[i] != current) continue;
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

        internal TrackEntry(Animation animation, bool loop) { Animation = animation; Loop = loop; }
        internal void OnEnd(AnimationState state, int index) => End?.Invoke(state, index);
    }

    public class Animation
    {
        public string name;
        public string Name => name;
        // Without data an animation lasts 1 s, except Walking, whose caller (Pet.WalkingPlay) counts on 3 s.
        internal float? duration;
        public float Duration => duration ?? (name == "Walking" ? 3f : 1f);
        public List<Timeline> Timelines = new List<Timeline>();
        public Animation(string name) { this.name = name; }
    }

    public interface Timeline { }
    public class EventTimeline : Timeline { public Event[] Events = new Event[0]; }

    public class AnimationStateData { public SkeletonData SkeletonData = new SkeletonData(); }

    public class SkeletonData
    {
        public List<Animation> Animations = new List<Animation>();

        // An animation lasts until its last event.
        public static SkeletonData FromJson(string json)
        {
            var data = new SkeletonData();
            using JsonDocument doc = JsonDocument.Parse(json);
            if (!doc.RootElement.TryGetProperty("animations", out JsonElement animations)) return data;
            foreach (JsonProperty a in animations.EnumerateObject())
            {
                var events = new List<Event>();
                if (a.Value.TryGetProperty("events", out JsonElement list))
                    foreach (JsonElement e in list.EnumerateArray())
                        events.Add(new Event(new EventData(e.GetProperty("name").GetString()))
                        {
                            Time = Number(e, "time"), Int = (int)Number(e, "int"), Float = Number(e, "float"),
                            String = e.TryGetProperty("string", out JsonElement s) ? s.GetString() : null,
                        });
                var animation = new Animation(a.Name) { duration = events.Count > 0 ? events.Max(e => e.Time) : null };
                animation.Timelines.Add(new EventTimeline { Events = events.ToArray() });
                data.Animations.Add(animation);
            }
            return data;
        }

        static float Number(JsonElement e, string name) => e.TryGetProperty(name, out JsonElement v) ? v.GetSingle() : 0f;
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
        public float Time;
        public int Int;
        public float Float;
        public string String;
        public Event(EventData data) { Data = data; }
    }
}
