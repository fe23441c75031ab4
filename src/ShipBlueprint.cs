using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;

/// <summary>
/// A ship design is the list of its units plus the metadata written by WriteToString.
/// </summary>
[Serializable]
public class ShipBlueprint : List<ShipBlueprintUnit> {
	
	public DateTime creationTime; // Time the design was created
	public DateTime sessionStartTime; // Time the game session started
	public string customName; // User-specified name
	public ulong? publishedFileId; // SteamCloud id, if published to Workshop
	
	public ShipBlueprint() {
		creationTime = DateTime.Now;
	}

	public void AddUnit(string unitSerializedName, int level, IntVector2 gridPosition, IntVector2 gridDirection) {
		var newUnitBp = new ShipBlueprintUnit();
		newUnitBp.unitLookupName = unitSerializedName;
		newUnitBp.level = level;
		newUnitBp.gridPosition = gridPosition;
		newUnitBp.gridDirection = gridDirection;
		Add(newUnitBp);
	}

	public void Print() {
		Debug.Log("Ship creationTime=" + creationTime + " sessionStartTime=" + sessionStartTime);
		foreach (var unitBp in this) {
			string printStr = string.Empty;
			printStr += unitBp.unitLookupName + ",";
			printStr += unitBp.level + ",";
			printStr += unitBp.gridPosition + ",";
			printStr += unitBp.gridDirection;
			Debug.Log(printStr);
		}
	}

	/// <summary>
	/// One "key,value;" record per line. A unit is "unit,name,level,x,y,dx,dy;". Reading splits
	/// records on ';' and fields on ','.
	/// </summary>
	public string WriteToString() {
		string s = "customName," + customName + ";\n";
		s += "creationTime," + creationTime.ToString("O") + ";\n";
		s += "sessionStartTime," + sessionStartTime.ToString("O") + ";\n";
		// Written only when set. Without this record, reading leaves it null.
		if (publishedFileId.HasValue)
			s += "publishedFileId," + publishedFileId.ToString() + ";\n";
		foreach (var unit in this) {
			s += "unit,";
			s += unit.unitLookupName + ",";
			s += unit.level + ",";
			s += unit.gridPosition.x + ",";
			s += unit.gridPosition.y + ",";
			s += unit.gridDirection.x + ",";
			s += unit.gridDirection.y + ";\n";
		}
		return s;
	}

	public void ReadFromString(string s) {
		// Records may come in any order. Units are appended, so reading into a non-empty blueprint
		// adds to its existing units.
		var lines = s.Split(';');
		foreach (var line in lines) {
			var trim = line.Trim();
			var words = trim.Split(',');
			if (words == null)
				continue;
			// The empty piece after the final ';' matches no case and is ignored.
			switch (words[0]) {
				case "customName":
					// The name may hold commas, so it is the whole rest of the record.
					customName = trim.Substring(words[0].Length + 1);
					break;
				case "creationTime":
					// Exported with "O", so parse with "O"
					creationTime = DateTime.ParseExact(words[1], "O", CultureInfo.InvariantCulture);
					break;
				case "sessionStartTime":
					// Exported with "O", so parse with "O"
					sessionStartTime = DateTime.ParseExact(words[1], "O", CultureInfo.InvariantCulture);
					break;
				case "publishedFileId":
					if (words[1] != string.Empty) {
						publishedFileId = Convert.ToUInt64(words[1]);
					}
					break;
				case "unit":
					// "unit,s,level,x,y,dx,dy;" = 7 words
					if (words.Length == 7) {
						var unitSerializedName = words[1];
						var level = int.Parse(words[2]);
						var gridPosition = new IntVector2(int.Parse(words[3]), int.Parse(words[4]));
						var gridDirection = new IntVector2(int.Parse(words[5]), int.Parse(words[6]));
            AddUnit(unitSerializedName, level, gridPosition, gridDirection);
					}
					break;
			}
		}
	}

	// Returns the filepath where this design is to be saved
	public string GetFilePath() {
		return UiShipHistory.savedShipDir + "/" + GetFileName();
	}

	public string GetFileNameWithoutExtension() {
		// 17 digits, from year to millisecond. Designs created in the same millisecond get the
		// same file name.
		return creationTime.ToString("yyyyMMddHHmmssfff");
	}

	public string GetFileName() {
		return GetFileNameWithoutExtension() + UiShipHistory.shipExtension;
	}

	public string GetScreenshotPath() {
		return UiShipHistory.uploadDir + "/" + GetFileNameWithoutExtension() + ".png";
	}
	
} 

[Serializable]
public class ShipBlueprintUnit {
	public string unitLookupName; // Refers to the unit (via a prefab) that should be spawned at the given position.
	public int level;
	public IntVector2 gridPosition;
	public IntVector2 gridDirection;
}
