/*
 * Holds one parsed element and reads its attributes as typed values. A missing attribute gives
 * null from GetAttribute and SplitPair, and each typed reader gives null whenever Core's parse
 * helper returns false, so callers test for null rather than catch exceptions. Vector and point
 * attributes go through SplitPair, which splits on the comma and accepts exactly two parts, so
 * "1,2,3" or "5" give null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Microsoft.Xna.Framework;

namespace Quail2D
{
    /// <summary>
    /// One element of a file read by Core.ParseXMLFile: its name, attributes, child elements and text.
    /// Vector and point attributes are written as two numbers separated by a comma, "X,Y".
    /// </summary>
    public class cXMLElement
    {
        public String Name;
        public Dictionary<String, String> Attributes = new Dictionary<String, String>();
        public cXMLElementList Children = new cXMLElementList();
        public String Content;

        public String GetAttribute(String AttributeName)
        {
            String Value;
            // TryGetValue turns a missing key into null instead of the KeyNotFoundException the
            // indexer would throw; with the default comparer, keys match case-sensitively.
            return Attributes.TryGetValue(AttributeName, out Value) ? Value : null;
        }

        public int? GetAttributeAsInt(String AttributeName)
        {
            int Value;
            // The (int?)null cast gives both branches of the conditional the same type, int?; the
            // bool and Vector2 readers need it for the same reason.
            return Core.ParseInt(GetAttribute(AttributeName), out Value) ? Value : (int?)null;
        }

        public bool? GetAttributeAsBool(String AttributeName)
        {
            bool Value;
            return Core.ParseBool(GetAttribute(AttributeName), out Value) ? Value : (bool?)null;
        }

        public Vector2? GetAttributeAsVector2(String AttributeName)
        {
            String[] Parts = SplitPair(AttributeName);
            float X, Y;
            // Each part goes to Core.ParseFloat as it stands, so a space after the comma, as in
            // "3, 4", is passed along with the number.
            if (Parts == null || !Core.ParseFloat(Parts[0], out X) || !Core.ParseFloat(Parts[1], out Y)) { return null; }
            return new Vector2(X, Y);
        }

        public Point? GetAttributeAsPoint(String AttributeName)
        {
            String[] Parts = SplitPair(AttributeName);
            int X, Y;
            if (Parts == null || !Core.ParseInt(Parts[0], out X) || !Core.ParseInt(Parts[1], out Y)) { return null; }
            return new Point(X, Y);
        }

        private String[] SplitPair(String AttributeName)
        {
            String Value = GetAttribute(AttributeName);
            if (Value == null) { return null; }
            String[] Parts = Value.Split(',');
            return Parts.Length == 2 ? Parts : null;
        }
    }
}
