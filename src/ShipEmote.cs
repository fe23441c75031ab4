/*
 * Extends Blip with an Image reference for showing an emote.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShipEmote : Blip {

	public Image emote;

}
