/*
 * Holds the user settings and reads or writes them as one Options XML element with a child element
 * per setting. The constructor sets the defaults, and mist starts on only when the machine reports
 * more than one processor. Load overwrites only the settings it manages to read and swallows any
 * error, so a missing or malformed file leaves the rest unchanged. Save writes booleans as "1" or
 * "0", which ReadContentAsBoolean reads back.
 */
using System;
using System.Xml;
using System.Text;

namespace Zombiez
{
    class Options
    {
        public bool fastAndUgly;
        public bool mist;
        public bool sound;
        public string playerName;

        public Options()
        {
            fastAndUgly = false;
            mist = Environment.ProcessorCount > 1;
            sound = true;
            playerName = "";
        }
		
		public void Load(string filename)
        {
            //assign vars with values in XML
            XmlTextReader reader = null;
            try
            {
                reader = new XmlTextReader(filename);
                // Without a resolver the reader fetches no external resources while parsing.
                reader.XmlResolver = null;
                // If the root element is not Options this throws, and the catch below leaves every
                // setting as it was.
                reader.ReadStartElement("Options");
                while (reader.Read())
                {
                    string name = reader.Name;

                    // End loop at the end of options element
                    if ("Options" == name)
                        break;

                    reader.MoveToContent();

                    // This steps from a child's start tag onto its text, so the cases below read
                    // the value directly.
                    reader.Read();

                    switch (name)
                    {
                        case "fastAndUgly":
                            fastAndUgly = reader.ReadContentAsBoolean();
                            break;
                        case "mist":
                            mist = reader.ReadContentAsBoolean();
                            break;
                        case "sound":
                            sound = reader.ReadContentAsBoolean();
                            break;
                        case "playerName":
                            // From an empty element the reader stepped past it, not into its text.
                            playerName = reader.Depth > 1 ? reader.ReadContentAsString() : "";
                            break;
                    }
                    // This consumes the child's closing tag, so the next Read lands on the
                    // following setting.
                    reader.ReadEndElement();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
		}
		
        public void Save(string filename)
        {
		
			// Create the xmlTextWriter
			XmlTextWriter xmlTW = null;
			try
			        {   
			        // This creates or overwrites the file. A failure anywhere below falls to the
			        // catch, and nothing is reported to the caller.
			        xmlTW = new XmlTextWriter(filename, Encoding.UTF8);

			  
			        // Format the XML
			        xmlTW.Formatting = Formatting.Indented;
			        xmlTW.WriteStartDocument();
			        xmlTW.WriteStartElement("Options");
            
			        // "1" and "0" are valid XML booleans, which is how Load parses these back.
			        xmlTW.WriteElementString("fastAndUgly", fastAndUgly ? "1" : "0");
			        xmlTW.WriteElementString("mist", mist ? "1" : "0");
			        xmlTW.WriteElementString("sound", sound ? "1" : "0");
			        xmlTW.WriteElementString("playerName", playerName);
			
			        // End xml
			        xmlTW.WriteEndElement();
			        xmlTW.WriteEndDocument();
			        // Close flushes the buffered XML to the file; before this the file may be
			        // incomplete.
			        xmlTW.Close();
			        
			        }
			        catch (Exception)
			        {
			        // A failed write still lets go of the file; closing flushes, so it may fail too.
			        try { if (xmlTW != null) xmlTW.Close(); } catch (Exception) { }
			        }
        }
    }
}
