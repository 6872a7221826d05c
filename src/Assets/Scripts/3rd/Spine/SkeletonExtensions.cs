/*
 * Adds helpers to Spine's Skeleton: looking up an attachment by slot name, which throws
 * ArgumentException when the slot is missing, and tinting from a Unity Color or Color32, whose
 * 0–255 bytes are first scaled to 0–1 floats.
 */
using UnityEngine;
using System;
using Spine;

public static class SkeletonExtensions {
	public static Spine.Attachment GetAttachment (this Skeleton skeleton, string slotName, string attachmentName) {
		var index = skeleton.data.FindSlotIndex(slotName);
		if (index == -1)
			throw new System.ArgumentException("Slot not found: " + slotName, "slotName");
		return skeleton.GetAttachment(index, attachmentName);
	}

	public static void SetColor (this Skeleton skeleton, Color color) {
		skeleton.r = color.r;
		skeleton.g = color.g;
		skeleton.b = color.b;
		skeleton.a = color.a;
	}

	public static void SetColor (this Skeleton skeleton, Color32 color) {
		var floatColor = new Color(color.r / 255f, color.g / 255f, color.b / 255f, color.a / 255f);
		skeleton.SetColor(floatColor);
	}
}
