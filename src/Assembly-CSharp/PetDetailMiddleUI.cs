/*
 * Adds a page reference to the base's mirrored two-widget slide.
 */
using UnityEngine;

public class PetDetailMiddleUI : DetailMiddleUI
{
	public PetDetailPage_v2 detail;
}
