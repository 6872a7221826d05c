/*
 * Loads a pet's serial and story text from extra.json under the persistent data path. It shows
 * them in a panel that slides vertically between y -420 (hidden) and y 0 (shown). LoadStory must
 * run before OnClick_PetStory for the texts to be filled. storyTween holds the running slide, and
 * opening or closing stops it first, so StoryMove resumes from wherever the panel stopped.
 */
using System;
using System.IO;
using System.Collections;
using UnityEngine;

public class PetDetailStory : MonoBehaviour
{
	public UIPanel storyPanel;
	public UIWidget storyWidget;
	public UILabel storySerial;
	public UILabel storyText;
	public UIScrollView storyView;
	public UIScrollBar storyBar;
	public bool hasStory;
	public Coroutine storyTween;
	public bool isShow;

	public string storyFile = string.Empty;
	public string petSerial = string.Empty;
	public string petStory = string.Empty;

	[ContextMenu("LoadStory")]
	public void LoadStory(string petID) {
		storyFile = string.Format("{0}/Assets/pets/Pet{1}/extra.json", Application.persistentDataPath, petID);
		// When the file is missing, petSerial and petStory keep their earlier values.
		hasStory = File.Exists(storyFile);
		if (hasStory) {
			string jsonString = File.ReadAllText(storyFile);
			LitJson.JsonData jsonData = LitJson.JsonMapper.ToObject(jsonString);
			petSerial = jsonData["serial"].ToString();
			petStory = jsonData["story"].ToString();
			// "[/n]" markers in the story become real line breaks.
			petStory = petStory.Replace("[/n]", Environment.NewLine);
		}
	}

	public void OnClick_PetStory() {
		if (storyTween != null) {
			storyWidget.StopCoroutine(storyTween);
		}
		storyPanel.gameObject.SetActive(true);
		// The scroll view's panel is ordered one above the story panel so its content draws on
		// top.
		storyPanel.sortingOrder = 215;
		storyView.panel.sortingOrder = 216;

		storySerial.text = petSerial;
		storyText.text = petStory;
		storyView.ResetPosition();
		storyBar.value = 0;
		storyTween = storyWidget.StartCoroutine(StoryIn());
	}

	public void OnClick_CloseStory() {
		if (storyTween != null) {
			storyWidget.StopCoroutine(storyTween);
		}
		storyTween = storyWidget.StartCoroutine(StoryOut());
	}

	public IEnumerator StoryIn() {
		isShow = true;
		yield return StoryMove(-420f, 0f);
		storyTween = null;
	}

	public IEnumerator StoryOut() {
		yield return StoryMove(0f, -420f);
		storyPanel.gameObject.SetActive(false);
		storyTween = null;
		isShow = false;
	}

	public IEnumerator StoryMove(float a, float b) {
		WaitForEndOfFrame eof = new WaitForEndOfFrame();
		Transform trans = storyWidget.transform;
		// Time arithmetic
		float dur = 0.18f;
		// The start time is shifted back by the fraction of the path already covered, so an
		// interrupted slide takes only the remaining time. For example, going from -420 to 0 while
		// at -210 gives pass = 0.5 * 0.18 = 0.09 s left.
		float pass = Mathf.InverseLerp(a, b, trans.localPosition.y) * dur;
		float s = Time.time - pass;
		float e = s + dur;
		while (Time.time.CompareTo(e) < 0) {
			// Animation
			float t = Mathf.InverseLerp(s, e, Time.time);
			float y = Mathf.LerpUnclamped(a, b, t);
			trans.localPosition = new UnityEngine.Vector3(0f, y, 0f);
			yield return eof;
		}
		// Finalize
		trans.localPosition = new UnityEngine.Vector3(0f, b, 0f);
	}
}
