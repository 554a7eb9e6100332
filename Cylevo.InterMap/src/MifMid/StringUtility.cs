/*
 * Splits text on the given separators while keeping each double-quoted section, quotes included,
 * as a single token, and drops empty tokens. For example, the text "Times New Roman" 1 10, with
 * the quotes, gives three tokens.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cylevo.InterMap.MifMid
{
	internal static class StringUtility
	{
		public static string[] Split(string str, params char[] separator)
		{ 
			System.Collections.ArrayList sa= new System.Collections.ArrayList();
			string s;
			int prev = 0;
			int next = 0;

			while ((next = str.IndexOf('\"', prev)) != -1)
			{
				s = str.Substring(prev, next - prev);
				sa.AddRange(s.Split(separator));

				prev = next;
				// An opening quote without a closing one throws.
				if ((next = str.IndexOf('\"', prev + 1)) == -1)
				{
					throw new System.Exception("Строка разбора содержит нечетное число кавычек");
				}

				s = str.Substring(prev, next - prev + 1);
				sa.Add(s);

				prev = next + 1;
			}
			s = str.Substring(prev);
			sa.AddRange(s.Split(separator));

			System.Collections.ArrayList pRemArray = new System.Collections.ArrayList();
			for (int i = 0; i < sa.Count; i++)
			{
				string sUntrim = (string)sa[i];
				if (sUntrim == string.Empty) pRemArray.Add(i);
			}
			for (int i = pRemArray.Count - 1; i >= 0; i--)
			{
				sa.RemoveAt((int)pRemArray[i]);
			}
			return (string[])sa.ToArray(typeof(string));
		}
	}
}
