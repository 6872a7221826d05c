/*
 * Extends CharacterBackpackPage, adding only a private GameObject field for a finger object.
 */
using UnityEngine;

public class CharacterBackpackPageGuide : CharacterBackpackPage {
		
	private GameObject _fingerObj;
}
