/*
 * Loads each configured key binding, a primary and an alternate key, from PlayerPrefs in Awake,
 * falling back to its defaults, and answers by name whether either key is held. Assigning
 * CurrentMapping or CurrentAltMapping writes the key back to PlayerPrefs at once, under "Control"
 * or "ControlAlt" plus the internal name, so loading and saving share one key scheme.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ControlMap : MonoBehaviour
{
	public ControlMapping[] mappings;
	public static ControlMap Instance { get; private set; }
	private Dictionary<string, ControlMapping> mappingDict;

	private void Awake ()
	{
		Instance = this;

		mappingDict = new Dictionary<string, ControlMapping>();

		foreach (ControlMapping mapping in mappings)
		{
			// Add throws if two mappings share an internalName.
			mappingDict.Add(mapping.internalName, mapping);

			// Read saved control mapping

			string saveKeyName = "Control" + mapping.internalName;

			if (PlayerPrefs.HasKey(saveKeyName))
			{
				mapping.CurrentMapping = (KeyCode) PlayerPrefs.GetInt(saveKeyName);
			}
			else
			{
				// Assigning through the property also stores the default in PlayerPrefs.
				mapping.CurrentMapping = mapping.defaultMapping;
			}

			saveKeyName = "ControlAlt" + mapping.internalName;

			if (PlayerPrefs.HasKey(saveKeyName))
			{
				mapping.CurrentAltMapping = (KeyCode) PlayerPrefs.GetInt(saveKeyName);
			}
			else
			{
				mapping.CurrentAltMapping = mapping.defaultAltMapping;
			}
		}
	}

	public bool Check (string mappingName)
	{
		// An unknown name throws KeyNotFoundException.
		ControlMapping mapping = mappingDict[mappingName];
		return Input.GetKey(mapping.CurrentMapping) || Input.GetKey(mapping.CurrentAltMapping);
	}

	public ControlMapping GetMappingByName (string mappingName)
	{
		return mappingDict[mappingName];
	}
}

[Serializable]
public class ControlMapping
{
	public string internalName;
	public string externalName;
	public KeyCode defaultMapping;
	public KeyCode defaultAltMapping;

	[HideInInspector]
	public UiControlMapping uiControlMapping;
	[HideInInspector]
	public UiControlMapping uiAltControlMapping;

	private KeyCode currentMapping;
	public KeyCode CurrentMapping
	{
		get
		{
			return currentMapping;
		}
		set
		{
			currentMapping = value;

			PlayerPrefs.SetInt("Control" + internalName, (int) value);
		}
	}

	private KeyCode currentAltMapping;
	public KeyCode CurrentAltMapping
	{
		get
		{
			return currentAltMapping;
		}
		set
		{
			currentAltMapping = value;

			PlayerPrefs.SetInt("ControlAlt" + internalName, (int) value);
		}
	}

	public void ResetToDefault ()
	{
		CurrentMapping = defaultMapping;
		CurrentAltMapping = defaultAltMapping;
		// Both UI references must be set before this is called, as they are hidden from the
		// inspector and not filled in this class.
		uiControlMapping.UpdateText();
		uiAltControlMapping.UpdateText();
	}
}
