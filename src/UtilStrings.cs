/*
 * String helpers for trimming and for escaping characters as XML entities.
 */
using System;

public static class UtilStrings {
    
	public static string TrimSpace(string untrimmed) {
		if (string.IsNullOrEmpty(untrimmed))
			return string.Empty;

		return untrimmed.Trim();
	}


    public static string ReplaceUnsafeChars(string source) {

        // Ampersands are escaped first so the entities added next are not escaped again.
        source = source.Replace("&", "&amp;");
        source = source.Replace("'", "&apos;");
        source = source.Replace("\"", "&quot;");


        return source;
    }
}
