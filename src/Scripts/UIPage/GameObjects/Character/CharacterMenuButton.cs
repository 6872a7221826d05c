/*
 * An empty MenuButton subclass that gives the character menu's buttons their own type.
 */
using UnityEngine;

public class CharacterMenuButton : MenuButton {
}
