/*
 * Turns lines of the form "key = value" into a dictionary for lookup by key. Lines without the
 * separator are skipped.
 */
using System;
using System.Collections.Generic;

namespace TorriTor
{
    internal class DataParser
    {
        private readonly Dictionary<string, string> myDataDictionary = new Dictionary<string, string>();

        internal DataParser(List<string> data, string splitString = " = " )
        {
            // An explicit null separator falls back to the same default " = ".
            if (splitString == null) splitString = " = ";
            foreach (var str in data)
            {
                if(str.Contains(splitString))
                {   
                    try {
                        // Only the first two pieces are kept: "a = b = c" stores "b" under "a".
                        // Keys and values are not trimmed. A repeated key makes Add throw, which
                        // is rethrown as KeyNotFoundException along with the offending line.
                        myDataDictionary.Add(str.Split(new[]{splitString}, StringSplitOptions.None)[0],
                            str.Split(new[] {splitString}, StringSplitOptions.None)[1]);
                    }
                    catch(Exception ex)
                    {
                        throw new KeyNotFoundException("Parsing error. Incorrect data format." 
                        + Environment.NewLine + str + Environment.NewLine + ex.Message );
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown key instead of throwing.
        /// </summary>
        internal string GetDataFromKey(string key)
        {
            try 
            { 
                if(myDataDictionary.ContainsKey(key))
                {
                    myDataDictionary.TryGetValue(key, out var data);
                    return data;    
                }
                return null;
            }
            catch { return null; }
        }
    }
}
