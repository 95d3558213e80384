/*
 * Converts tracks and their modifiers to and from an XML text with a MusicStudio root, a Version
 * attribute and a Tracks element holding one Track element per track. Writing always goes through
 * writeXmlForTrack: for a flat list, for all rows of a track manager with each row index stored on
 * its tracks, or as one document per track. Reading parses the text, takes the version from the
 * root and builds each track with createTrackFromXml, returning either a flat list or tracks
 * sorted into rows. Numbers are written with a '.' separator and read back in the current culture,
 * and missing values fall back to defaults.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using Common.Logging;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using System.Globalization;
using System.Collections.Concurrent;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections.ObjectModel;

namespace MusicStudio.Classes.Editor
{
    public class TrackXmlWriter
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        //----------------------------------------------------------------------
        private static string doubleToXmlString(double fValue)
        {
            // Formats as fixed-point with the current culture's default number of decimals, then
            // swaps that culture's separator for '.'. For example, 2.5 in a culture using a comma
            // and two decimals becomes "2,50" and then "2.50". Values are rounded to that many
            // decimals, so finer positions are lost on save.
            return String.Format("{0:f}", fValue).Replace(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator, ".");
        }
        //----------------------------------------------------------------------
        private static XmlElement getElementByTagName(XmlElement parent, string sTagName)
        {
            // GetElementsByTagName searches all descendants in document order, not just direct
            // children, so the first match may sit in a nested element. The reader relies on a
            // Modifier's own Timestamp and Duration being written before its nested type element.
            XmlNodeList elements = parent.GetElementsByTagName(sTagName);
            if (elements.Count == 0)
                return null;

            return (XmlElement)elements[0];
        }
        //----------------------------------------------------------------------
        private static string getStringValue(XmlElement parent, string sElementName, string sDefault)
        {
            XmlElement e = getElementByTagName(parent, sElementName);
            if (e != null)
            {
                return e.InnerText;
            }
            return sDefault;
        }
        //----------------------------------------------------------------------
        private static double getDoubleValue(XmlElement parent, string sElementName, double fDefault)
        {
            // A missing element yields an empty string, which fails to parse, so fDefault is
            // returned.
            string sValue = getStringValue(parent, sElementName, "");

            return getDoubleValue(sValue, fDefault);

        }
        //----------------------------------------------------------------------
        private static double getDoubleValue(string value, double fDefault)
        {
            double fValue;
            // Reverses doubleToXmlString by putting the culture's separator back before parsing in
            // the current culture; unparseable text gives fDefault.
            if (double.TryParse(value.Replace(".", System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator), out fValue))
            {
                return fValue;
            }
            return fDefault;

        }
        //----------------------------------------------------------------------
        private static int getIntValue(XmlElement parent, string sElementName, int fDefault)
        {
            // The default is passed as text, so a missing element parses back to that same
            // default.
            string sValue = getStringValue(parent, sElementName, fDefault.ToString());
            int fValue;
            if (int.TryParse(sValue, out fValue))
            {
                return fValue;
            }
            return fDefault;

        }
        //----------------------------------------------------------------------
        private static int getIntAttribute(XmlElement parent, string sElementName, int fDefault)
        {
            int fValue;
            // GetAttribute gives an empty string for a missing attribute, which fails to parse, so
            // the default is returned.
            if (int.TryParse(parent.GetAttribute(sElementName), out fValue))
            {
                return fValue;
            }
            return fDefault;

        }
        //----------------------------------------------------------------------
        /// nXmlVersion = 1; Fade Start / End relative to SourceStartEnd - use parent->Duration to convert it to an absolute Timestamp
        /// nXmlVersion = 2; Fade has absolute Timestamp
        //
        private static Track createTrackFromXml(XmlElement trackElement, int nXmlVersion)
        {
            // read Track
            var track = new Track();
            // Every loaded track is Normal; missing times default to 0 and a missing Uri to an
            // empty string.
            track.TrackType = Track.TrackTypeEnum.Normal;
            track.TrackStart = getDoubleValue(trackElement, "TrackStart", 0);
            track.SourceStartTime = getDoubleValue(trackElement, "SourceStartTime", 0);
            track.SourceEndTime = getDoubleValue(trackElement, "SourceEndTime", 0);
            track.SetUri(getStringValue(trackElement, "Uri", ""));

            // read Modifiers
            XmlElement modifiersElement = getElementByTagName(trackElement, "Modifiers");
            if (modifiersElement != null)
            {
                var modifierList = modifiersElement.GetElementsByTagName("Modifier");
                // Each Modifier element is checked for every known type, so one element could
                // yield several modifiers.
                foreach (XmlElement modifierElement in modifierList)
                {
          
                    // check known modifiertypes
                    var fadelist = modifierElement.GetElementsByTagName("TrackModifierFade");
                    // All fade children are read, while each type below takes only its first
                    // match.
                    foreach (XmlElement e2 in fadelist)
                    {
                        var fade = new TrackModifierFade();
                        fade.Timestamp = getDoubleValue(modifierElement, "Timestamp", 0);
                        fade.StartValue = getDoubleValue(e2, "StartValue", 0);
                        fade.EndValue = getDoubleValue(e2, "EndValue", 0);
                        fade.Duration = getDoubleValue(modifierElement, "Duration", 0);

                        // With Version 1 or no Version attribute, fade times are stored relative
                        // to the source start: SourceStartTime 12 and a stored Timestamp 3 load as
                        // 15. Higher versions, such as the 4 written by this class, are taken as
                        // absolute.
                        if (nXmlVersion <= 1)
                        {
                            fade.Timestamp += track.SourceStartTime;
                        }

                        // Fades are added in file order; the other types follow in the fixed order
                        // equalizer, speed, tempo, pitch, normalize within each Modifier element.
                        track.TrackModifier.Add(fade);
                    }


                    var element = getElementByTagName(modifierElement, "TrackModifierEqualizer");
 
                    if (element != null)
                    {
                        var modifier = new TrackModifierEqualizer();
                        // The Modifier-level Timestamp is found first because writeXmlForTrack
                        // writes it before the copy inside the equalizer element.
                        modifier.Timestamp = getDoubleValue(modifierElement, "Timestamp", 0);
                        modifier.Duration = getDoubleValue(modifierElement, "Duration", 0);
                        // Bands missing from the XML stay 0; each Value's Index attribute picks
                        // its slot and defaults to 0.
                        double[] aDbvalue = new double[10];
                       
                        var dbValuesList = trackElement.GetElementsByTagName("Values");

                        if (dbValuesList.Count > 0)
                        {
                            foreach (XmlElement value in modifierElement.GetElementsByTagName("Value"))
                            {
                                int nIndex = getIntAttribute(value, "Index", 0);
                                // The text goes through the same '.'-to-culture conversion as
                                // element values; an unparseable value stores 0.
                                aDbvalue[nIndex] = getDoubleValue(value.InnerText, 0);
                            }
                        }
                        modifier.DBValues = aDbvalue;

                        track.TrackModifier.Add(modifier);
                    }

                    element = getElementByTagName(modifierElement, "TrackModifierSpeed");
                    if (element != null)
                    {
                        var modifier = new TrackModifierSpeed();
                        modifier.Timestamp = getDoubleValue(modifierElement, "Timestamp", 0);
                        modifier.Duration = getDoubleValue(modifierElement, "Duration", 0);
                        modifier.SpeedFactor = getDoubleValue(element, "SpeedFactor", 1);

                        track.TrackModifier.Add(modifier);
                    }

                    element = getElementByTagName(modifierElement, "TrackModifierTempo");
                    if (element != null)
                    {
                        var modifier = new TrackModifierTempo();
                        modifier.Timestamp = getDoubleValue(modifierElement, "Timestamp", 0);
                        modifier.Duration = getDoubleValue(modifierElement, "Duration", 0);
                        modifier.SpeedFactor = getDoubleValue(element, "SpeedFactor", 1);

                        track.TrackModifier.Add(modifier);
                    }

                    element = getElementByTagName(modifierElement, "TrackModifierPitch");
                    if (element != null)
                    {
                        var modifier = new TrackModifierPitch();
                        modifier.Timestamp = getDoubleValue(modifierElement, "Timestamp", 0);
                        modifier.Duration = getDoubleValue(modifierElement, "Duration", 0);
                        modifier.PitchFactor = getDoubleValue(element, "PitchFactor", 1);

                        track.TrackModifier.Add(modifier);
                    }

                    element = getElementByTagName(modifierElement, "TrackModifierNormalize");
                    if (element != null)
                    {
                        var modifier = new TrackModifierNormalize();
                        modifier.Timestamp = getDoubleValue(modifierElement, "Timestamp", 0);
                        modifier.Duration = getDoubleValue(modifierElement, "Duration", 0);
                        modifier.VolumeFactor = getDoubleValue(element, "Volume", 1);
                        // The fallbacks 1 and 0.15 match the defaults set by the
                        // TrackModifierNormalize constructor.
                        modifier.DampingFactor = getDoubleValue(element, "Damping", 0.15);

                        track.TrackModifier.Add(modifier);
                    }


                }
            }
            return track;
        }
        //----------------------------------------------------------------------
        /// <summary>
        /// reads a xml sting and creates new Track List
        /// </summary>
        public static List<Track> readTracklistFromXml(string sXml)
        {
            // create doc
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, DTDs and external entities referenced by the text are not fetched.
            xmlDoc.XmlResolver = null;

            try
            {
                // Malformed XML is logged and reported as a null result rather than an exception.
                xmlDoc.LoadXml(sXml);
            }
            catch (Exception e)
            {
                log.Exception(e);
                return null;
            }

            // read xml
            List<Track> trackList = new List<Track>();

            // read the XML data
            XmlNodeList rootNodes = xmlDoc.GetElementsByTagName("*");
            // The first element in document order is the root; null is returned for a document
            // without elements or without a Tracks element.
            if (rootNodes.Count == 0)
                return null;

            var rootElement = (XmlElement)rootNodes[0];
            if (rootElement == null)
                return null;

            // Read once from the root and applied to every track.
            int nXmlVersion = getIntAttribute(rootElement, "Version", 1);
            var tracksElement = getElementByTagName(rootElement, "Tracks");
            if (tracksElement == null)
                return null;

            // Track elements are found at any depth under Tracks, in document order; a parsed
            // document with none yields an empty list.
            foreach (var e in tracksElement.GetElementsByTagName("Track"))
            {
                var trackElement = (XmlElement)e;

                // The same nXmlVersion applies to every track, so one file cannot mix relative and
                // absolute fade times.
                var track = createTrackFromXml(trackElement, nXmlVersion);
                trackList.Add(track);

            }

            return trackList;
        }

        //----------------------------------------------------------------------
        public static ObservableCollection<ObservableCollection<Track>> readTrackManagerFromXml(string sXml)
        {
            // create doc
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;

            try
            {
                xmlDoc.LoadXml(sXml);
            }
            catch (Exception e)
            {
                log.Exception(e);
                return null;
            }

            // read xml
            var trackLists = new ObservableCollection<ObservableCollection<Track>>();
            // All MaxRowCount rows are created up front so any valid row index can be filled
            // directly; rows that stay empty remain in the result.
            for(int i=0;i<TrackEditorCanvas.MaxRowCount;i++)
            {
                trackLists.Add(new ObservableCollection<Track>());
            }

            // read the XML data
            XmlNodeList rootNodes = xmlDoc.GetElementsByTagName("*");
            // Applies the same root and Tracks checks as readTracklistFromXml, returning null when
            // one fails.
            if (rootNodes.Count == 0)
                return null;

            var rootElement = (XmlElement)rootNodes[0];
            if (rootElement == null)
                return null;

            int nXmlVersion = getIntAttribute(rootElement, "Version", 1);
            var tracksElement = getElementByTagName(rootElement, "Tracks");
            if (tracksElement == null)
                return null;

            foreach (var e in tracksElement.GetElementsByTagName("Track"))
            {
                var trackElement = (XmlElement)e;

                var track = createTrackFromXml(trackElement, nXmlVersion);
                // This element is written by createXmlFromTrackManager and
                // createXmlListFromTrackManager; a track without it goes to row 0.
                int trackRowIndex = getIntValue(trackElement,"TracksEditorRowIndex",0);

                // An index out of range, such as -1 or any value of MaxRowCount or more, falls
                // back to row 0 rather than dropping the track.
                if (trackRowIndex >= TrackEditorCanvas.MaxRowCount || trackRowIndex < 0) 
                    trackRowIndex = 0;
                
                // Tracks are appended, so their order within a row follows the document.
                trackLists[trackRowIndex].Add(track);

            }
            
            return trackLists;
        }
        //----------------------------------------------------------------------
        private static float[] parseFloatValues(string p)
        {
            // Splits on single spaces only. An entry that does not parse in the current culture
            // stays 0, so "1 x 3" gives 1, 0, 3, and a double space adds a 0.
            string[] values = p.Split(' ');
            float[] ret = new float[values.Length];
            int i = 0;
            foreach (string value in values)
            {
                float fvalue = 0;
                if (float.TryParse(value, out fvalue))
                    ret[i] = fvalue;
                i++;
            }

            return ret;
        }
        //----------------------------------------------------------------------
        public static string createXmlFromTracklist(IList<Track> trackList)
        {
            
            StringWriter sw = new StringWriter();
            // No XML declaration is written because WriteStartDocument is not called, so the text
            // starts at the root element.
            XmlTextWriter writer = new XmlTextWriter(sw);

            writer.WriteStartElement("MusicStudio");
            // Version 4 makes the readers treat fade timestamps as absolute.
            writer.WriteAttributeString("Version", "4");

            writer.WriteStartElement("Tracks");

            foreach (var track in trackList)
            {
                // No extra values are passed, so tracks written here carry no row index and load
                // into row 0 through readTrackManagerFromXml.
                writeXmlForTrack(track, writer, null);
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
            // Closing flushes the writer, so sw holds the complete text.
            writer.Close();

           return sw.ToString();
        }
        //----------------------------------------------------------------------
        public static string createXmlFromTrackManager(TrackEditorManager trackmanager)
        {

            StringWriter sw = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(sw);

            writer.WriteStartElement("MusicStudio");
            writer.WriteAttributeString("Version", "4");

            // Reused for every row; it is cleared and refilled with the row index before each
            // row's tracks are written.
            Dictionary<string,string> additionalValues = new Dictionary<string,string>();
           
            writer.WriteStartElement("Tracks");

            // Rows are written in order, so when read back, tracks keep their row and their order
            // within it.
            for (int i = 0; i < trackmanager.GetRowCount(); i ++)
            {

                // write tmp row index
                additionalValues.Clear();
                additionalValues.Add("TracksEditorRowIndex", i.ToString());

                foreach (var track in trackmanager.GetRow(i))
                {
                    writeXmlForTrack(track, writer, additionalValues);
                }
            }
                writer.WriteEndElement();

            writer.WriteEndElement();
            writer.Close();

            return sw.ToString(); 
        }
        //--------------------------------------------------------------------
        public static List<string> createXmlListFromTrackManager(TrackEditorManager trackmanager)
        {
            // Builds one complete document per track, each with its own writer, so either reader
            // can read every string on its own.
            var ret = new List<string>();

            StringWriter sw = null;
            XmlTextWriter writer = null;

            var additionalValues = new Dictionary<string,string>();
           
            for (int i = 0; i < trackmanager.GetRowCount(); i ++)
            {

                // write tmp row index
                additionalValues.Clear();
                additionalValues.Add("TracksEditorRowIndex", i.ToString());

                foreach (var track in trackmanager.GetRow(i))
                {
                    // A fresh StringWriter per track keeps the strings independent; sharing one
                    // would carry earlier tracks into later strings.
                    sw = new StringWriter();
                    writer = new XmlTextWriter(sw);
                    writer.WriteStartElement("MusicStudio");
                    writer.WriteAttributeString("Version", "4");
                    writer.WriteStartElement("Tracks");
                    writeXmlForTrack(track, writer, additionalValues);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.Close();

                    // The writer was closed first, so all of this track's output is in sw.
                    ret.Add(sw.ToString());
                }
            }


            return ret;
        }


            // save a track into xml format
        private static void writeXmlForTrack(Track track, XmlTextWriter writer, Dictionary<string,string> additionalTrackValues)
        {
            if (writer == null || track == null)
                return;

            // Silent tracks are left out of the output entirely, so they are not restored on load.
            if (track.TrackType == Track.TrackTypeEnum.Silent)
                return;

            writer.WriteStartElement("Track");
            writer.WriteElementString("TrackStart", doubleToXmlString(track.TrackStart));
            writer.WriteElementString("SourceStartTime", doubleToXmlString(track.SourceStartTime));
            writer.WriteElementString("SourceEndTime", doubleToXmlString(track.SourceEndTime));
            // No Uri element is written for a null Uri, and the reader then uses an empty string.
            if (track.Uri != null)
                writer.WriteElementString("Uri", track.Uri.ToString());

            if (additionalTrackValues != null)
            {
                foreach (var additionalKV in additionalTrackValues)
                {
                    // Each extra pair becomes a child element of Track, for example an element
                    // named TracksEditorRowIndex with the text 2.
                    writer.WriteElementString(additionalKV.Key, additionalKV.Value);
                }
            }
            writer.WriteStartElement("Modifiers");

            foreach (var mod in track.TrackModifier)
            {
                writer.WriteStartElement("Modifier");
                // Timestamp and Duration come before the type element so the reader's descendant
                // search finds these first.
                writer.WriteElementString("Timestamp", doubleToXmlString(mod.Timestamp));
                writer.WriteElementString("Duration", doubleToXmlString(mod.Duration));
                // Types are matched exactly with GetType, so a subclass of any modifier type gets
                // no type element and is not restored as a modifier on load.
                if (mod.GetType().Equals(typeof(TrackModifierFade)))
                {
                    writer.WriteStartElement("TrackModifierFade");
                    writer.WriteElementString("StartValue", doubleToXmlString(((TrackModifierFade)mod).StartValue));
                    writer.WriteElementString("EndValue", doubleToXmlString(((TrackModifierFade)mod).EndValue));
                    writer.WriteEndElement();
                }
                if (mod.GetType().Equals(typeof(TrackModifierNormalize)))
                {
                    writer.WriteStartElement("TrackModifierNormalize");
                    writer.WriteElementString("Volume", doubleToXmlString(((TrackModifierNormalize)mod).VolumeFactor));
                    writer.WriteElementString("Damping", doubleToXmlString(((TrackModifierNormalize)mod).DampingFactor));
                    writer.WriteEndElement();
                }

                // Writes Timestamp and Duration a second time inside the type element, then
                // exactly ten Value elements tagged with their Index; DBValues must have at least
                // ten entries.
                if (mod.GetType().Equals(typeof(TrackModifierEqualizer)))
                {
                    writer.WriteStartElement("TrackModifierEqualizer");
                    writer.WriteElementString("Timestamp", doubleToXmlString(mod.Timestamp));
                    writer.WriteElementString("Duration", doubleToXmlString(mod.Duration));
                    writer.WriteStartElement("Values");
                    for (int i = 0; i < 10; i++)
                    {
                        writer.WriteStartElement("Value");
                        writer.WriteAttributeString("Index", i.ToString());
                        // Each band value is rounded by doubleToXmlString like every other number.
                        writer.WriteString(doubleToXmlString(((TrackModifierEqualizer)mod).DBValues[i]));
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                if (mod.GetType().Equals(typeof(TrackModifierSpeed)))
                {
                    writer.WriteStartElement("TrackModifierSpeed");
                    writer.WriteElementString("SpeedFactor", doubleToXmlString(((TrackModifierSpeed)mod).SpeedFactor));
                    writer.WriteEndElement();
                }
                if (mod.GetType().Equals(typeof(TrackModifierTempo)))
                {
                    writer.WriteStartElement("TrackModifierTempo");
                    writer.WriteElementString("SpeedFactor", doubleToXmlString(((TrackModifierTempo)mod).SpeedFactor));
                    writer.WriteEndElement();
                }
                if (mod.GetType().Equals(typeof(TrackModifierPitch)))
                {
                    writer.WriteStartElement("TrackModifierPitch");
                    writer.WriteElementString("PitchFactor", doubleToXmlString(((TrackModifierPitch)mod).PitchFactor));
                    writer.WriteEndElement();
                }
                // Closes Modifier; the two closes after the loop end Modifiers and then Track.
                writer.WriteEndElement();

            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
        //----------------------------------------------------------------------

    }
}
