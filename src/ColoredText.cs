/*
 * Draws text in colour with IMGUI: ColoredText measures and draws one label in its own colour, and
 * MultiColoredText lays several of them side by side on one row. Drawing must happen during OnGUI,
 * as all GUI calls do. The GUI content colour is swapped for each label and then restored.
 */
using UnityEngine;
using System.Collections.Generic;

public class ColoredText {
    public string text;
    public Color color;
    public GUIStyle style;

    public ColoredText()
        : this(string.Empty, Color.white) { }

    public ColoredText(string t, Color c)
        : this(t, c, null) { }

    public ColoredText(string t, Color c, GUIStyle s) {
        text = t;
        color = c;
        style = s;
    }

    /// <summary>
    /// Measures the text, draws it at that width from rect.x, and returns the width so callers can
    /// place the next label.
    /// </summary>
    public float DrawGuiBox(Rect rect) {
        Color original = GUI.contentColor;
        GUI.contentColor = color;

        GUIContent content = new GUIContent(text);
        rect.width = CalcSize().x;

        GUI.Label(rect, content, style);

        GUI.contentColor = original;
        return rect.width;
    }

    public Vector2 CalcSize() {
        GUIContent label = new GUIContent(text);
        Vector2 size;

        if (style != null) {
            size = style.CalcSize(label);
        } else {
            // Without its own style the label is measured with the current skin's label style.
            size = GUI.skin.label.CalcSize(label);
        }

        return size;
    }
}

public class MultiColoredText {
    public GUIStyle style;

    private List<ColoredText> parts = new List<ColoredText>();

    public MultiColoredText() {}

    /// <summary>
    /// Each part copies the style in effect when it is added; later changes to style affect only
    /// later parts.
    /// </summary>
    public void AddText(string t) {
        AddText(t, Color.white);
    }

    public void AddText(string t, Color c) {
        parts.Add(new ColoredText(t, c, style));
    }

    public void Clear() {
        parts.Clear();
    }

    /// <summary>
    /// Shifts rect.x by the width of the part just drawn, so each part starts where the previous
    /// one ended.
    /// </summary>
    public void DrawGuiBox(Rect rect) {
        float runningWidth = 0;

        foreach (ColoredText text in parts) {
            rect.x += runningWidth;
            runningWidth = text.DrawGuiBox(rect);
        }
    }

    /// <summary>
    /// Total width of all parts and the tallest part's height; an empty list gives zero.
    /// </summary>
    public Vector2 CalcSize() {
        float width = 0;
        float maxHeight = 0;

        foreach (ColoredText text in parts) {
            Vector2 size = text.CalcSize();
            width += size.x;
            maxHeight = Mathf.Max(maxHeight, size.y);
        }

        return new Vector2(width, maxHeight);
    }
}
