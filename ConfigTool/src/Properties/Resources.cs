/*
 * Reads files embedded in the assembly under the ConfigTool.Resources prefix. Each property getter
 * opens the resource again on every access, so XmlDict returns a fresh string and each image
 * property returns a new Bitmap that the caller owns.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace ConfigTool.Properties
{
    /// <summary>
    /// Resources embedded from the Resources folder.
    /// </summary>
    internal class Resources
    {
        private static Stream GetStream(string fileName)
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream("ConfigTool.Resources." + fileName);
        }

        /// <summary>
        /// Default settings in the DictGen form.
        /// </summary>
        internal static string XmlDict
        {
            get
            {
                // The reader disposes the resource stream once the whole text is read.
                using (StreamReader reader = new StreamReader(GetStream("XmlDict.xml")))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        internal static Bitmap AddChannel
        {
            get
            {
                return new Bitmap(GetStream("AddChannel.png"));
            }
        }

        internal static Bitmap DeleteChannel
        {
            get
            {
                return new Bitmap(GetStream("DeleteChannel.png"));
            }
        }
    }
}
