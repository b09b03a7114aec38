/*
 * Holds string settings in a dictionary and converts them to and from a single Base64 string. The
 * encoding is an Int32 count followed by each key and value in BinaryWriter's length-prefixed
 * string format, so Load reads exactly what ToBase64 writes. Lookups of absent keys give an empty
 * string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Obvivia.Interfaces.MediaExchange;

namespace Obvivia.ConnectorCommon
{
    public class SettingsContainer
    {
        /// <summary>
        /// Keys are compared with the dictionary's default, case-sensitive string comparer.
        /// </summary>
        private Dictionary<string, string> lst = new Dictionary<string, string>();

        /// <summary>
        /// A null or empty string leaves the container empty. For malformed or truncated data, or a
        /// duplicate key, the error is logged, and the pairs read before the failure stay loaded.
        /// </summary>
        public void Load(string Base64String)
        {
            try
            {
                // Clearing first means a load replaces all earlier values instead of merging with
                // them.
                lst.Clear();

                // Is there anything to do?
                if (string.IsNullOrEmpty(Base64String))
                {
                    return;
                }

                // Read as a sequence of key/value pairs
                byte[] data = System.Convert.FromBase64String(Base64String);
                using (MemoryStream ms = new MemoryStream(data))
                {
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        // The count is read first and then drives how many key and value pairs are
                        // read.
                        int nCount = br.ReadInt32();
                        for (int i = 0; i < nCount; i++)
                        {
                            string key = br.ReadString();
                            string val = br.ReadString();
                            lst.Add(key, val);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MediaErrorLog.Log(ex);
            }
        }

        /// <summary>
        /// A container with no entries still writes a count of 0, and Load reads that back as
        /// empty.
        /// </summary>
        public string ToBase64()
        {
            string strResult;
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    bw.Write(lst.Count);
                    foreach (string key in lst.Keys)
                    {
                        bw.Write(key);
                        bw.Write(lst[key]);
                    }
                }
                // The BinaryWriter has already flushed its data on disposal, and ToArray works on
                // the closed stream.
                ms.Close();
                strResult = System.Convert.ToBase64String(ms.ToArray());
            }
            return strResult;
        }

        /// <summary>
        /// Removing and then adding makes SetValue overwrite an existing key, where a plain Add
        /// would throw on a duplicate.
        /// </summary>
        public void SetValue(string Key, string Value)
        {
            // Overwrite
            if (lst.ContainsKey(Key))
            {
                lst.Remove(Key);
            }

            lst.Add(Key, Value);
        }

        /// <summary>
        /// An absent key and a stored empty string both return string.Empty.
        /// </summary>
        public string GetValue(string Key)
        {
            // Fetch it
            if (lst.ContainsKey(Key))
            {
                return lst[Key];
            }

            // Default
            return string.Empty;
        }
    }
}
