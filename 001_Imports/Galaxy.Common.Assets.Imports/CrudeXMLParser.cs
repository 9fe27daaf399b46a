/*
 * Reads a line-based skeleton description and turns each bone tag line into a node holding a name,
 * aliases, pivot offset, rotation and scale. CrudeXMLParser.ParseXMLFile starts a fresh
 * XMLSkeleton, scans the file line by line, and appends one node per bone line to Bones_All.
 * XMLSkeleton answers lookups by name or alias: ResolveJoinName maps a joint name to its canonical
 * bone name, and GetXMLTranslation builds a bind matrix from the first matching node or returns
 * the caller's fallback.
 */
using Galaxy.Common.Assets;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Galaxy.Common.Assets.Imports
{
    public class CrudeXMLParser
    {
        /// <summary>
        /// Replaced by each ParseXMLFile call and filled by ReadBoneLine, so the private helpers
        /// rely on ParseXMLFile having set it first.
        /// </summary>
        private XMLSkeleton obSkeleXML;

        public XMLSkeleton ParseXMLFile(string strPath)
        {
            obSkeleXML = new XMLSkeleton();

            // Open the File
            ReadFile(strPath);

            // Return the Object
            return obSkeleXML;
        }

        /// <summary>
        /// Throws GalaxyImportException when the path does not exist. Lines are trimmed before
        /// testing, so indented bone tags still count, but only a line that begins with "&lt;bone "
        /// is read; a tag spread over several lines or following other text on a line is skipped.
        /// </summary>
        private void ReadFile(string SkelePath)
        {
            // Confirm it's there
            if (!File.Exists(SkelePath))
            {
                throw new GalaxyImportException("Unable to find the Skeleton XML File");
            }

            using (StreamReader objReader = new StreamReader(SkelePath))
            {
                string strLine = string.Empty;
                while ((strLine = objReader.ReadLine()) != null)
                {
                    // Trim the Line
                    strLine = strLine.Trim();

                    // Test it
                    if (strLine != string.Empty
                            && !strLine.StartsWith(";")
                            && strLine.StartsWith("<bone "))
                    {
                        ReadBoneLine(strLine);
                    }
                }
            }
        }

        private void ReadBoneLine(string line)
        {
            XMLSkeletonNode newbone = new XMLSkeletonNode();

            // Loop through the stuff...
            int index = line.IndexOf('=');
            int left;
            int right;
            char[] arrChars = new char[2] { '=', '"' };
            // Walks every '=' in the line, treating each as the end of an attribute key whose
            // value runs from the quote just after the '=' to the next quote.
            while (index > -1)
            {
                left = line.Substring(0, index).LastIndexOf(' ');
                right = line.IndexOf('"', index + 2);

                // For ` pivot="0 0 1.067"`, left is the space before pivot and right the closing
                // quote, so the trimmed slice pivot="0 0 1.067 splits on '=' and '"' into
                // ["pivot", "0 0 1.067"].
                string[] arrSplits =
                    line.Substring(left, right - left).Trim().Split(arrChars, StringSplitOptions.RemoveEmptyEntries);

                // Keys other than these five are ignored, and a repeated key overwrites the
                // earlier value.
                switch (arrSplits[0])
                {
                    case "name":
                        newbone.node_name = arrSplits[1];
                        break;

                    case "aliases":
                        // Aliases are space separated, so a value of "a b" yields two aliases.
                        newbone.node_aliases = arrSplits[1].Split(' ').ToList();
                        break;

                    case "pivot":
                        newbone.node_offset = ParseVector(arrSplits[1]);
                        break;

                    case "rot":
                        newbone.node_rotation = ParseVector(arrSplits[1]);
                        break;

                    case "scale":
                        newbone.node_scale = ParseVector(arrSplits[1]);
                        break;
                }

                index = line.IndexOf('=', index + 1);
            }

            // A node is added even when no name attribute was found, leaving node_name null.
            obSkeleXML.Bones_All.Add(newbone);
        }

        /// <summary>
        /// Expects three space-separated numbers in invariant-culture format (dot decimal
        /// separator); "1.5 0 -2" gives (1.5, 0, -2), extra values are ignored, and fewer make the
        /// indexing throw.
        /// </summary>
        private Vector3 ParseVector(string strInput)
        {
            string[] arrInput = strInput.Split(' ');

            Single x = Convert.ToSingle(arrInput[0], System.Globalization.CultureInfo.InvariantCulture);
            Single y = Convert.ToSingle(arrInput[1], System.Globalization.CultureInfo.InvariantCulture);
            Single z = Convert.ToSingle(arrInput[2], System.Globalization.CultureInfo.InvariantCulture);

            return new Vector3(x, y, z);
        }
    }

    public class XMLSkeleton
    {
        public List<XMLSkeletonNode> Bones_All;

        private Matrix mxRotateFix;

        public XMLSkeleton()
        {
            Bones_All = new List<XMLSkeletonNode>();
            // Fixed rotation (pitch -90°, roll 270°) applied to every pivot offset in
            // GetXMLTranslation.
            mxRotateFix = Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(0), MathHelper.ToRadians(-90), MathHelper.ToRadians(270));
        }

        /// <summary>
        /// Checks nodes in list order and returns the name of the first whose name or alias equals
        /// strName; "neckDummy" maps to "mNeck" only when no node claims it, and any other unknown
        /// name is returned unchanged.
        /// </summary>
        public string ResolveJoinName(string strName)
        {
            foreach (XMLSkeletonNode item in Bones_All)
            {
                if (item.node_name == strName)
                {
                    return item.node_name;
                }
                else if (item.node_aliases.Contains(strName))
                {
                    return item.node_name;
                }
            }

            if (strName == "neckDummy")
                return "mNeck";

            // If we couldn't find it - Just move on
            return strName;
        }

        internal Matrix GetXMLTranslation(string strName, Matrix FallBack)
        {
            Vector3 scale = Vector3.One;
            Vector3 offset = Vector3.Zero;
            Vector3 rotation = Vector3.Zero;

            foreach (XMLSkeletonNode item in Bones_All)
            {
                // First match wins, so a name listed by two bones takes the earlier bone's values.
                if (item.node_name == strName || item.node_aliases.Contains(strName))
                {
                    scale = item.node_scale;
                    offset = item.node_offset;
                    rotation = item.node_rotation;

                    scale = FixZUp_Scale(scale);
                    offset = FixZUp_Translation(offset);

                    // Rotation values are passed straight through as radians in yaw, pitch, roll
                    // order.
                    Matrix mxRot = Matrix.CreateFromYawPitchRoll(rotation.X, rotation.Y, rotation.Z);
                    // In XNA's row-vector order this scales, then rotates, then translates, so the
                    // offset is not scaled or rotated by the node's own values.
                    return Matrix.CreateScale(scale) * mxRot * Matrix.CreateTranslation(offset);
                }
            }

            // Didn't find an override value -- return the fallback instead
            return FallBack;
        }

        private Vector3 FixZUp_Translation(Vector3 input)
        {
            Matrix matrix = Matrix.CreateTranslation(input) * mxRotateFix;
            return matrix.Translation;
        }

        /// <summary>
        /// Swaps Y and Z: (1, 2, 3) becomes (1, 3, 2).
        /// </summary>
        private Vector3 FixZUp_Scale(Vector3 input)
        {
            Vector3 output = default(Vector3);
            output.X = input.X;
            output.Y = input.Z;
            output.Z = input.Y;
            return output;
        }
    }

    public class XMLSkeletonNode
    {
        public string node_name;

        public List<string> node_aliases;
        /// <summary>
        /// These defaults give an identity transform for any attribute a bone line leaves out.
        /// </summary>
        public Vector3 node_offset = Vector3.Zero;
        public Vector3 node_rotation = Vector3.Zero;
        public Vector3 node_scale = Vector3.One;

        public XMLSkeletonNode()
        {
            node_aliases = new List<string>();
        }
    }
}
