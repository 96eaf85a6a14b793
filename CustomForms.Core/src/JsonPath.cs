/*
 * Splits a JSON path into parts that keep their leading separator. The parts join back into the
 * original text, the last part can be dropped to get the parent, and it can be read as the child
 * name. For "a.b[0].c" the parts are "a", ".b", "[0]" and ".c"; Parent gives "a.b[0]" and Child
 * gives "c".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CustomForms.Core
{
    public class JsonPath
    {
        public const char PathSeparator = '.';
        public const char ArrayOpenBracket = '[';

        private string[] PathParts;

        public JsonPath(string path)
        {
            List<string> tokens = new List<string>();
            string buffer = "";
            foreach (var ch in path)
            {
                if (ch == PathSeparator || ch == ArrayOpenBracket)
                {
                    tokens.Add(buffer);
                    buffer = "";
                }
                // A separator opens the next part rather than closing the last one, which is why
                // ToString joins the parts with nothing between them. A path that starts with "."
                // yields an empty first part.
                buffer += ch;
            }
            tokens.Add(buffer);
            PathParts = tokens.ToArray();
        }

        private JsonPath(string[] parts)
        {
            this.PathParts = parts;
        }

        public JsonPath Parent
        {
            // A path with a single part gives a parent with no parts, whose text is empty.
            get => new JsonPath(PathParts.Take(PathParts.Length - 1).ToArray());
        }

        public string Child
        {
            get
            {
                var child = PathParts.Last();
                // Only a dot is stripped; an index part stays as "[0]".
                if (child.StartsWith("."))
                {
                    return child.Substring(1);
                }
                else
                {
                    return child;
                }
            }
        }

        public override string ToString()
        {
            return string.Join("", PathParts);
        }
    }
}
