/*
 * Configures a machine-readable-zone filter for TD1 documents, which have three lines of 30
 * characters. It also parses recognized zone text into its fields. OutputElements takes a regex
 * match from GetMatch and writes fifteen image properties named "<target>.<id>.00.TD1Doc_<field>".
 * GetTD1DocPropertyValue reads them back by a localized element name, but only under the "User"
 * target and the fixed base key. Settings are saved to and loaded from an INI section through
 * TD1DocSetting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Mivolix.Imaging.Filter;
using DocumentCaptureCore.Properties;

namespace DocumentCapture
{
    public class TD1DocFilterSetting : IImageFilterSetting, ICloneable
    {
        private IImageFilter filter;
        public TD1DocSetting TD1DocSettings { get; set; }

        private static readonly Guid typeId = new Guid("8FC1CB54-650C-49EF-A28A-1FC3D48DD697");

        /// <summary>
        /// Reads through GetTD1DocPropertyValue only find values written by OutputElements with
        /// processingTarget "User" and an id equal to this GUID.
        /// </summary>
        public const string TD1DocBaseIndexKey = "e3a04858-9b26-4ed0-9b2a-b95273432f88";

        /// <summary>
        /// These are the trimmed localized names of the fourteen selectable fields, the same
        /// strings GetTD1DocPropertyValue compares against IndexItem.Element.
        /// </summary>
        public static List<string> Elements = new List<string>() { Resources.String_UpperMachineReadableLine.Trim(),
                                                                    Resources.String_MiddleMachineReadableLine.Trim(),
                                                                    Resources.String_LowerMachineReadableLine.Trim(),
                                                                    Resources.String_Type.Trim(),
                                                                    Resources.String_IssuingState.Trim(),
                                                                    Resources.String_DocumentNumber.Trim(),
                                                                    Resources.String_UpperOptionalDataLine.Trim(),
                                                                    Resources.String_DateOfBirth.Trim(),
                                                                    Resources.String_Sex.Trim(),
                                                                    Resources.String_DateOfExpiry.Trim(),
                                                                    Resources.String_Nationality.Trim(),
                                                                    Resources.String_MiddleOptionalDataLine.Trim(),
                                                                    Resources.String_Surname.Trim(),
                                                                    Resources.String_GivenName.Trim()
        };

        /// <summary>
        /// Every part has a fixed width, so any match is exactly 90 characters: 30 per line. Group
        /// 1 is the type, 2 the issuing state, 3 the document number, 5 optional data, 6 the birth
        /// date, 10 the sex, 11 the expiry date, 15 the nationality, 16 optional data and 18 the
        /// name field. Groups 4, 9, 14 and 17 are single digits, and 7, 8, 12 and 13 are the nested
        /// month and day parts. Months must be 01 to 12 and days 01 to 31.
        /// </summary>
        public static Regex td1DocRegex = new Regex(@"([IAC]{1}[A-Z<]{1})([A-Z<]{3})([A-Z0-9<]{9})([0-9]{1})([A-Z0-9<]{15})([0-9]{2}(0[1-9]|1[0-2])(0[1-9]|1[0-9]|2[0-9]|3[01]))([0-9]{1})([MFX<]{1})([0-9]{2}(0[1-9]|1[0-2])(0[1-9]|1[0-9]|2[0-9]|3[01]))([0-9]{1})([A-Z<]{3})([A-Z0-9<]{11})([0-9]{1})([A-Z0-9<]{30})");

        /// <summary>
        /// A double filler "&lt;&lt;" separates the surname from the given names in the name field.
        /// </summary>
        public string[] nameSeparatorChar = new[] { "<<" };

        public TD1DocFilterSetting()
        {
            TD1DocSettings = new TD1DocSetting();
        }

        /// <summary>
        /// Sets a caller-chosen key, whereas CreateUniqueIndexKey assigns a new random one.
        /// </summary>
        public void SetIndexKey(Guid indexKey)
        {
            IndexKey = indexKey;
        }

        public static Match GetMatch(string text)
        {
            // The pattern is not anchored, so the 90 characters may sit anywhere in the text, but
            // they must be contiguous with no line breaks between the lines. The first match is
            // returned.
            Match match = td1DocRegex.Match(text) ;

            return match;
        }

       

        public void OutputElements(IImageDatabase imageDatabase, int imageIndex, string processingTarget, Match match, Guid id)
        {
                                    
            // When there is no match, every key is written as an empty string, which clears values
            // left from an earlier recognition.
            if(match.Success)
            {
                try
                {
                    imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.TD1Doc_AllMRZ", match.Groups[0]?.Value ?? string.Empty);
                    // Since a match is always 90 characters, the offsets 0, 30 and 60 split it
                    // into the three 30-character lines without going out of range.
                    imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.TD1Doc_UpperMachineReadableLine", match.Groups[0]?.Value.Substring(0,30) ?? string.Empty);
                    imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.TD1Doc_MiddleMachineReadableLine", match.Groups[0]?.Value.Substring(30, 30) ?? string.Empty);
                    imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.TD1Doc_LowerMachineReadableLine", match.Groups[0]?.Value.Substring(60, 30) ?? string.Empty);

                    // Fillers are removed from the type only; for example, "I<" becomes "I". The
                    // other fields keep their "<" characters.
                    imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.TD1Doc_Type", match.Groups[1].Value.Replace("<", ""));
                    imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.TD1Doc_IssuingState", match.Groups[2].Value);
                    imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.TD1Doc_DocumentNumber", match.Groups[3].Value);
                    imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.TD1Doc_UpperOptionalDataLine", match.Groups[5].Value);
                    imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.TD1Doc_DateOfBirth", match.Groups[6].Value);
                    imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.TD1Doc_Sex", match.Groups[10].Value);
                    imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.TD1Doc_DateOfExpiry", match.Groups[11].Value);
                    imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.TD1Doc_Nationality", match.Groups[15].Value);
                    imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.TD1Doc_MiddleOptionalDataLine", match.Groups[16].Value);
                    // For a name field "DOE<<JOHN<PAUL" followed by fillers, splitting on "<<"
                    // gives "DOE" first, so the surname is "DOE". The given names become "JOHN
                    // PAUL" on the next line.
                    imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.TD1Doc_Surname", match.Groups[18].Value.Split(nameSeparatorChar, StringSplitOptions.None)[0].Replace("<"," "));
                    // When the name line has no double filler, there are no given names and an
                    // empty string is written.
                    imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.TD1Doc_Givennames", match.Groups[18].Value.Split(nameSeparatorChar, StringSplitOptions.None).ElementAtOrDefault(1)?.Replace("<", " ") ?? string.Empty);

                }
                catch { }
            }
            else
            {
                imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.TD1Doc_AllMRZ", string.Empty);
                imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.TD1Doc_UpperMachineReadableLine", string.Empty);
                imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.TD1Doc_MiddleMachineReadableLine", string.Empty);
                imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.TD1Doc_LowerMachineReadableLine", string.Empty);
                imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.TD1Doc_Type", string.Empty);
                imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.TD1Doc_IssuingState", string.Empty);
                imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.TD1Doc_DocumentNumber", string.Empty);
                imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.TD1Doc_UpperOptionalDataLine", string.Empty);
                imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.TD1Doc_DateOfBirth", string.Empty);
                imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.TD1Doc_Sex", string.Empty);
                imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.TD1Doc_DateOfExpiry", string.Empty);
                imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.TD1Doc_Nationality", string.Empty);
                imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.TD1Doc_MiddleOptionalDataLine", string.Empty);
                imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.TD1Doc_Surname", string.Empty);
                imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.TD1Doc_Givennames", string.Empty);
            }
        }



        /// <summary>
        /// Returns null when the stored property is missing or not a string. Returns "" when the
        /// element matches none of the fourteen names.
        /// </summary>
        public static string GetTD1DocPropertyValue(IndexItem index, int imageIndex, IImageDatabase database)
        {
            if (index.Element == Resources.String_UpperMachineReadableLine.Trim())
            {
                return database.GetImageProperty(imageIndex, "User." + TD1DocBaseIndexKey + "." + "00.TD1Doc_UpperMachineReadableLine") as string;
            }
            else if (index.Element == Resources.String_MiddleMachineReadableLine.Trim())
            {
                return database.GetImageProperty(imageIndex, "User." + TD1DocBaseIndexKey + "." + "00.TD1Doc_MiddleMachineReadableLine") as string;
            }
            else if (index.Element == Resources.String_LowerMachineReadableLine.Trim())
            {
                return database.GetImageProperty(imageIndex, "User." + TD1DocBaseIndexKey + "." + "00.TD1Doc_LowerMachineReadableLine") as string;
            }
            else if (index.Element == Resources.String_Type.Trim())
            {
                return database.GetImageProperty(imageIndex, "User." + TD1DocBaseIndexKey + "." + "00.TD1Doc_Type") as string;
            }
            else if (index.Element == Resources.String_IssuingState.Trim())
            {
                return database.GetImageProperty(imageIndex, "User." + TD1DocBaseIndexKey + "." + "00.TD1Doc_IssuingState") as string;
            }
            else if (index.Element == Resources.String_DocumentNumber.Trim())
            {
                return database.GetImageProperty(imageIndex, "User." + TD1DocBaseIndexKey + "." + "00.TD1Doc_DocumentNumber") as string;
            }
            else if (index.Element == Resources.String_UpperOptionalDataLine.Trim())
            {
                return database.GetImageProperty(imageIndex, "User." + TD1DocBaseIndexKey + "." + "00.TD1Doc_UpperOptionalDataLine") as string;
            }
            else if (index.Element == Resources.String_DateOfBirth.Trim())
            {
                return database.GetImageProperty(imageIndex, "User." + TD1DocBaseIndexKey + "." + "00.TD1Doc_DateOfBirth") as string;
            }
            else if (index.Element == Resources.String_Sex.Trim())
            {
                return database.GetImageProperty(imageIndex, "User." + TD1DocBaseIndexKey + "." + "00.TD1Doc_Sex") as string;
            }
            else if (index.Element == Resources.String_DateOfExpiry.Trim())
            {
                return database.GetImageProperty(imageIndex, "User." + TD1DocBaseIndexKey + "." + "00.TD1Doc_DateOfExpiry") as string;
            }
            else if (index.Element == Resources.String_Nationality.Trim())
            {
                return database.GetImageProperty(imageIndex, "User." + TD1DocBaseIndexKey + "." + "00.TD1Doc_Nationality") as string;
            }
            else if (index.Element == Resources.String_MiddleOptionalDataLine.Trim())
            {
                return database.GetImageProperty(imageIndex, "User." + TD1DocBaseIndexKey + "." + "00.TD1Doc_MiddleOptionalDataLine") as string;
            }
            else if (index.Element == Resources.String_Surname.Trim())
            {
                return database.GetImageProperty(imageIndex, "User." + TD1DocBaseIndexKey + "." + "00.TD1Doc_Surname") as string;
            }
            else if (index.Element == Resources.String_GivenName.Trim())
            {
                return database.GetImageProperty(imageIndex, "User." + TD1DocBaseIndexKey + "." + "00.TD1Doc_Givennames") as string;
            }

            // This is reached for any element name outside the list in Elements.
            return "";
        }


        public Guid IndexKey { get; private set; }

        public void CreateUniqueIndexKey()
        {
            IndexKey = Guid.NewGuid();
        }

        public virtual IImageFilter CreateFilter()
        {
            // There is no try/catch here, so a failed creation surfaces to the caller as an
            // exception from the next SetFilterProperty call.
            filter = ProjectUtility.CreateInstance("MRZFilter.dll", "Mivolix.Imaging.Filter.MRZFilter") as IImageFilter;
            filter.SetFilterProperty("DetectAllArea_Enabled", TD1DocSettings.DetectAllArea);
            filter.SetFilterProperty("TargetArea", TD1DocSettings.TargetArea);
            filter.SetFilterProperty("MrzType", 1);
            return filter;
        }

        public Guid TypeId => typeId;

        public void Save(string fileName, string sectionName)
        {
            IniDocument ini = new IniDocument();
            ini.Load(fileName);
            ini.SetValueAsString(sectionName, "TypeId", TypeId.ToString());
            ini.Save(fileName);

            // The INI file is saved with the TypeId before TD1DocSettings.Save writes into the
            // same section.
            TD1DocSettings.Save(fileName, sectionName);
        }


        public void Load(string fileName, string sectionName)
        {
            IniDocument ini = new IniDocument();
            ini.Load(fileName);
                        
            // The INI document loaded above is not read; TD1DocSetting's constructor reads the
            // file and section itself.
            TD1DocSettings = new TD1DocSetting(fileName, sectionName);
        }

        public int GetIndex()
        {
            // Throws when TD1DocSettings is null instead of returning a default index.
            return (TD1DocSettings?.Index).Value;
        }

        public object Clone()
        {
            // Copies TD1DocSettings through its copy constructor; IndexKey is not carried over.
            return new TD1DocFilterSetting
            {
               TD1DocSettings = new TD1DocSetting(TD1DocSettings)
            };
        }

        public static Guid GetTypeId()
        {
            return typeId;
        }
    }
}
