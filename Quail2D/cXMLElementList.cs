/*
 * Holds child elements in order and looks them up by name, including dotted paths that descend
 * level by level.
 */
using System;
using System.Collections.Generic;

namespace Quail2D
{
    public class cXMLElementList
    {
        public cXMLElement this[String ElementName]
        {
            get 
            {
                foreach(cXMLElement Element in Elements)
                { 
                    if(Element.Name == ElementName)
                    {
                        return Element;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// "Level.Layer" finds the first child named "Level", then resolves "Layer" within that
        /// element's children; any missing step returns null.
        /// </summary>
        public cXMLElement Get(String Path)
        {
            int Index = Path.IndexOf('.');

            cXMLElement Element = this[Index != -1 ? Path.Substring(0, Index) : Path];

            if(Element != null)
            {
                return Index != -1 ? Element.Children.Get(Path.Substring(Index + 1)) : Element;
            }

            return null;
        }

        public List<cXMLElement> Elements = new List<cXMLElement>();
    }
}
