/*
 * Maps classification codes held by entity types to Revit BuiltInCategory values, and tests codes
 * against dotted header numbers. A code is a string of two-digit pairs with an optional "sydeTro:"
 * prefix, and IsClassifiedAs compares those pairs with an H1 number and up to four subheaders.
 * TranslateToCategory takes a value spelled exactly as a BuiltInCategory name as that category.
 * Otherwise it gathers the category of every row whose code the value matches, from an embedded
 * CSV resource or, when no such resource exists, from the prefab table. Results are kept per
 * stripped value in a static cache, and both IsClassifiedAs and translation rewrite Value on the
 * objects passed in by removing dots, and in translation the exact prefix too.
 */
using sydeTro.RevitPlugin.Model.Odthx;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace sydeTro.RevitPlugin.Model.Entities
{
    internal static class ClassificationAndTypeTranslator
    {
        /// <summary>
        /// Accepts the code with or without the prefix (in any letter case), followed only by
        /// digits, so dots must be removed first.
        /// </summary>
        private static Regex rxParseClassification = new Regex(@"^(sydeTro:)?(?<H1>\d+)$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Fallback table of dotted codes and their categories, read only when the embedded CSV
        /// resource is absent. Each part is parsed as an integer and compared as a two-digit pair,
        /// so "5.15.01" means 05, 15, 01. A code may appear more than once with different
        /// categories, as "9.1.4" does with OST_Parking and OST_Rooms, and every matching row adds
        /// its category. Parts with a trailing space still parse, because int.Parse accepts
        /// trailing white space by default.
        /// </summary>
        private static List<Tuple<string, BuiltInCategory>> prefab = new List<Tuple<string, BuiltInCategory>>()
        {
            new Tuple <string, BuiltInCategory> ("5.5.1", BuiltInCategory.OST_Walls),
            new Tuple <string, BuiltInCategory> ("5.6.11", BuiltInCategory.OST_StairsRailing),
            new Tuple <string, BuiltInCategory> ("9.1.15", BuiltInCategory.OST_Rooms),
            new Tuple <string, BuiltInCategory> ("9.1.16", BuiltInCategory.OST_Rooms),
            new Tuple <string, BuiltInCategory> ("9.1.4", BuiltInCategory.OST_Parking),
            new Tuple <string, BuiltInCategory> ("9.1.17", BuiltInCategory.OST_Rooms),
            new Tuple <string, BuiltInCategory> ("9.1.18", BuiltInCategory.OST_Rooms),
            new Tuple <string, BuiltInCategory> ("9.1.19", BuiltInCategory.OST_Rooms),
            new Tuple <string, BuiltInCategory> ("9.1.20", BuiltInCategory.OST_Rooms),
            new Tuple <string, BuiltInCategory> ("5.9.2", BuiltInCategory.OST_Windows),
            new Tuple <string, BuiltInCategory> ("5.8.1", BuiltInCategory.OST_Windows),
            new Tuple <string, BuiltInCategory> ("5.6.2", BuiltInCategory.OST_Roofs),
            new Tuple <string, BuiltInCategory> ("5.15.01", BuiltInCategory.OST_Roofs),
            new Tuple <string, BuiltInCategory> ("5.3.1", BuiltInCategory.OST_Floors),
            new Tuple <string, BuiltInCategory> ("5.6.14", BuiltInCategory.OST_Floors),
            new Tuple <string, BuiltInCategory> ("3.2.2.10", BuiltInCategory.OST_CommunicationDevices),
            new Tuple <string, BuiltInCategory> ("9.1.1", BuiltInCategory.OST_Rooms),
            new Tuple <string, BuiltInCategory> ("5.2.5.2", BuiltInCategory.OST_Doors),
            new Tuple <string, BuiltInCategory> ("9.1.2", BuiltInCategory.OST_Rooms),
            new Tuple <string, BuiltInCategory> ("5.2.3.4", BuiltInCategory.OST_Stairs),
            new Tuple <string, BuiltInCategory> ("9.1.3", BuiltInCategory.OST_Rooms),
            new Tuple <string, BuiltInCategory> ("9.1.4", BuiltInCategory.OST_Rooms),
            new Tuple <string, BuiltInCategory> ("7.3.6.3", BuiltInCategory.OST_ElectricalEquipment),
            new Tuple <string, BuiltInCategory> ("9.1.5", BuiltInCategory.OST_Rooms),
            new Tuple <string, BuiltInCategory> ("9.1.6", BuiltInCategory.OST_Rooms),
            new Tuple <string, BuiltInCategory> ("9.1.7", BuiltInCategory.OST_Rooms),
            new Tuple <string, BuiltInCategory> ("9.1.8", BuiltInCategory.OST_Rooms),
            new Tuple <string, BuiltInCategory> ("7.3.9.4", BuiltInCategory.OST_ElectricalEquipment),
            new Tuple <string, BuiltInCategory> ("3.2.1.2", BuiltInCategory.OST_SpecialityEquipment),
            new Tuple <string, BuiltInCategory> ("3.2.2.10 ", BuiltInCategory.OST_CommunicationDevices),
            new Tuple <string, BuiltInCategory> ("3.2.2.10", BuiltInCategory.OST_CommunicationDevices),
            new Tuple <string, BuiltInCategory> ("5.8.2.3", BuiltInCategory.OST_Doors),
            new Tuple <string, BuiltInCategory> ("5.9.1.2", BuiltInCategory.OST_Doors),
            new Tuple <string, BuiltInCategory> ("3.2.1.8", BuiltInCategory.OST_SecurityDevices),
            new Tuple <string, BuiltInCategory> ("3.2.2.7", BuiltInCategory.OST_SecurityDevices),
            new Tuple <string, BuiltInCategory> ("9.1.13", BuiltInCategory.OST_Rooms),
            new Tuple <string, BuiltInCategory> ("7.2.1.3", BuiltInCategory.OST_DuctSystem),
            new Tuple <string, BuiltInCategory> ("7.2.1.4", BuiltInCategory.OST_DuctSystem),
            new Tuple <string, BuiltInCategory> ("7.2.3.5", BuiltInCategory.OST_DuctSystem),
            new Tuple <string, BuiltInCategory> ("7.2.3.8", BuiltInCategory.OST_Doors),
            new Tuple <string, BuiltInCategory> ("4.3.1", BuiltInCategory.OST_SecurityDevices),
            new Tuple <string, BuiltInCategory> ("4.3.4", BuiltInCategory.OST_SecurityDevices),
            new Tuple <string, BuiltInCategory> ("3.2.2.9", BuiltInCategory.OST_SecurityDevices),
            new Tuple <string, BuiltInCategory> ("4.2.4.9", BuiltInCategory.OST_SecurityDevices),
            new Tuple <string, BuiltInCategory> ("7.3.9.9", BuiltInCategory.OST_ElectricalEquipment),
            new Tuple <string, BuiltInCategory> ("7.4.6.4 ", BuiltInCategory.OST_PlumbingFixtures),
            new Tuple <string, BuiltInCategory> ("7.4.5.6", BuiltInCategory.OST_PlumbingFixtures),
            new Tuple <string, BuiltInCategory> ("7.4.5.8", BuiltInCategory.OST_PlumbingFixtures),
            new Tuple <string, BuiltInCategory> ("7.4.5.17", BuiltInCategory.OST_PlumbingFixtures),
            new Tuple <string, BuiltInCategory> ("7.4.5.12", BuiltInCategory.OST_PlumbingFixtures),
            new Tuple <string, BuiltInCategory> ("7.4.5.2", BuiltInCategory.OST_PlumbingFixtures),
            new Tuple <string, BuiltInCategory> ("7.1.2.1", BuiltInCategory.OST_MechanicalEquipment),
            new Tuple <string, BuiltInCategory> ("7.1.6.2", BuiltInCategory.OST_MechanicalEquipment),
            new Tuple <string, BuiltInCategory> ("7.1.2.3", BuiltInCategory.OST_MechanicalEquipment),
            new Tuple <string, BuiltInCategory> ("7.1.19", BuiltInCategory.OST_MechanicalEquipment),
            new Tuple <string, BuiltInCategory> ("7.3.6.4", BuiltInCategory.OST_SpecialityEquipment),
            new Tuple <string, BuiltInCategory> ("4.2.4.1", BuiltInCategory.OST_SecurityDevices),
            new Tuple <string, BuiltInCategory> ("4.2.3.4", BuiltInCategory.OST_PipingSystem),
            new Tuple <string, BuiltInCategory> ("4.2.2.1", BuiltInCategory.OST_DuctSystem),
            new Tuple <string, BuiltInCategory> ("4.2.2.6", BuiltInCategory.OST_DuctSystem),
            new Tuple <string, BuiltInCategory> ("4.2.2.4", BuiltInCategory.OST_DuctTerminal),
            new Tuple <string, BuiltInCategory> ("4.2.4.3", BuiltInCategory.OST_ElectricalEquipment),
            new Tuple <string, BuiltInCategory> ("4.2.4.7", BuiltInCategory.OST_ElectricalEquipment),
            new Tuple <string, BuiltInCategory> ("4.2.3.5", BuiltInCategory.OST_PipingSystem),
            new Tuple <string, BuiltInCategory> ("7.2.7.3", BuiltInCategory.OST_DuctTerminal),
            new Tuple <string, BuiltInCategory> ("4.2.3.2", BuiltInCategory.OST_SpecialityEquipment),
            new Tuple <string, BuiltInCategory> ("9.1.9", BuiltInCategory.OST_Rooms),
            new Tuple <string, BuiltInCategory> ("9.1.10", BuiltInCategory.OST_Rooms),
            new Tuple <string, BuiltInCategory> ("5.12.12.4", BuiltInCategory.OST_SpecialityEquipment),
            new Tuple <string, BuiltInCategory> ("7.4.3", BuiltInCategory.OST_SpecialityEquipment),
            new Tuple <string, BuiltInCategory> ("7.4.6.3", BuiltInCategory.OST_MechanicalEquipment),
            new Tuple <string, BuiltInCategory> ("3.1.1.21", BuiltInCategory.OST_SpecialityEquipment),
            new Tuple <string, BuiltInCategory> ("7.5.5.2", BuiltInCategory.OST_MechanicalEquipment),
            new Tuple <string, BuiltInCategory> ("9.1.11", BuiltInCategory.OST_Rooms),
            new Tuple <string, BuiltInCategory> ("8.1.7", BuiltInCategory.OST_Floors),
            new Tuple <string, BuiltInCategory> ("8.2.5", BuiltInCategory.OST_SpecialityEquipment),
            new Tuple <string, BuiltInCategory> ("8.2.10", BuiltInCategory.OST_SpecialityEquipment),
            new Tuple <string, BuiltInCategory> ("9.1.12", BuiltInCategory.OST_Rooms),
            new Tuple <string, BuiltInCategory> ("9.1.14", BuiltInCategory.OST_Rooms),
            new Tuple <string, BuiltInCategory> ("8.4.12", BuiltInCategory.OST_Site),
            new Tuple <string, BuiltInCategory> ("9.1.22", BuiltInCategory.OST_Rooms),
            new Tuple <string, BuiltInCategory> ("7.1.11", BuiltInCategory.OST_PipingSystem),
            new Tuple <string, BuiltInCategory> ("7.5.3.1", BuiltInCategory.OST_PipingSystem),
            new Tuple <string, BuiltInCategory> ("7.5.1.1", BuiltInCategory.OST_PipingSystem),
            new Tuple <string, BuiltInCategory> ("7.5.3.3", BuiltInCategory.OST_Site),
            new Tuple <string, BuiltInCategory> ("7.5.1.8", BuiltInCategory.OST_MechanicalEquipment),
            new Tuple <string, BuiltInCategory> ("7.4.2.2", BuiltInCategory.OST_MechanicalEquipment),
            new Tuple <string, BuiltInCategory> ("7.5.5.2", BuiltInCategory.OST_PipingSystem),
            new Tuple <string, BuiltInCategory> ("7.4.1.1", BuiltInCategory.OST_MechanicalEquipment),
            new Tuple <string, BuiltInCategory> ("7.3.9.2", BuiltInCategory.OST_ElectricalEquipment),
            new Tuple <string, BuiltInCategory> ("7.1.7.1", BuiltInCategory.OST_SpecialityEquipment),
            new Tuple <string, BuiltInCategory> ("7.1.6.1", BuiltInCategory.OST_MechanicalEquipment),
            new Tuple <string, BuiltInCategory> ("7.1.7.9", BuiltInCategory.OST_SpecialityEquipment),
            new Tuple <string, BuiltInCategory> ("7.4.3", BuiltInCategory.OST_MechanicalEquipment),
            new Tuple <string, BuiltInCategory> ("3.1.1.21", BuiltInCategory.OST_MechanicalEquipment),
            new Tuple <string, BuiltInCategory> ("7.1.7.10", BuiltInCategory.OST_SpecialityEquipment),
            new Tuple <string, BuiltInCategory> ("7.1.7.11", BuiltInCategory.OST_SpecialityEquipment),
            new Tuple <string, BuiltInCategory> ("7.2.4.5", BuiltInCategory.OST_MechanicalEquipment),
            new Tuple <string, BuiltInCategory> ("7.4.6.5", BuiltInCategory.OST_SpecialityEquipment),
            new Tuple <string, BuiltInCategory> ("7.1.15.2", BuiltInCategory.OST_MechanicalEquipment),
            new Tuple <string, BuiltInCategory> ("7.4.1.5", BuiltInCategory.OST_SpecialityEquipment),
            new Tuple <string, BuiltInCategory> ("7.1.17.8", BuiltInCategory.OST_SpecialityEquipment),
            new Tuple <string, BuiltInCategory> ("7.5.1.9", BuiltInCategory.OST_SpecialityEquipment),
            new Tuple <string, BuiltInCategory> ("7.3.2.1", BuiltInCategory.OST_SpecialityEquipment),
            new Tuple <string, BuiltInCategory> ("7.4.6.10", BuiltInCategory.OST_MechanicalEquipment),
            new Tuple <string, BuiltInCategory> ("7.1.3", BuiltInCategory.OST_MechanicalEquipment),
            new Tuple <string, BuiltInCategory> ("7.3.2.1", BuiltInCategory.OST_ElectricalEquipment),
            new Tuple <string, BuiltInCategory> ("7.1.14.2", BuiltInCategory.OST_MechanicalEquipment),
            new Tuple <string, BuiltInCategory> ("7.1.14.1", BuiltInCategory.OST_MechanicalEquipment),
            new Tuple <string, BuiltInCategory> ("7.5.1.8", BuiltInCategory.OST_SpecialityEquipment),
            new Tuple <string, BuiltInCategory> ("7.1.14.5", BuiltInCategory.OST_SpecialityEquipment),
            new Tuple <string, BuiltInCategory> ("7.4.1.4", BuiltInCategory.OST_SpecialityEquipment),
            new Tuple <string, BuiltInCategory> ("7.1.14.6", BuiltInCategory.OST_SpecialityEquipment),
            new Tuple <string, BuiltInCategory> ("7.1.17.10", BuiltInCategory.OST_SpecialityEquipment),
            new Tuple <string, BuiltInCategory> ("7.1.7.8", BuiltInCategory.OST_SpecialityEquipment),
        };

        /// <summary>
        /// Keyed by the value after dots and the exact prefix are removed, such as "07040517" or
        /// "OST_Walls". Being static, entries last as long as the class, so each key is resolved
        /// once. Empty lists are stored too.
        /// </summary>
        private static Dictionary<string, List<BuiltInCategory>> classifCache = new Dictionary<string, List<BuiltInCategory>>();

        public static bool IsClassifiedAs(this EntityTypeClass classification, int H1, params int[] subheaders)
        {
            // As an extension method this can be called on a null array element, which simply
            // fails to match.
            if (classification == null) return false;

            if (string.IsNullOrEmpty(classification.Value)) return false;
            // Dots are stripped in place on the caller's object before matching, so
            // "sydeTro:05.05.01" is stored and parsed as "sydeTro:050501".
            classification.Value = classification.Value.Replace(".", "");

            // The prefix is optional, so a value already stripped by TranslateToCategory still
            // matches. Any letter or other character left after dots are removed fails the match.
            var m = rxParseClassification.Match(classification.Value);
            if (m.Success == false) return false;

            var H1s = m.Groups["H1"].Value;

            // H1 is zero-padded, so H1 5 is compared with "05". An unpadded "5.5.1", stored as
            // "551", therefore reads as H1 "55".
            if (H1s.Length < 2) return false;
            if (H1s.Substring(0, 2) != H1.ToString("00")) return false;

            // A null subheaders array, passed explicitly, means only H1 is checked.
            if (subheaders != null)
            {
                // An odd trailing digit is never compared: "05051" checks only "05" and "05".
                if (subheaders.Length >= 1 && H1s.Length >= 4 && H1s.Substring(2, 2) != subheaders[0].ToString("00")) return false;
                if (subheaders.Length >= 2 && H1s.Length >= 6 && H1s.Substring(4, 2) != subheaders[1].ToString("00")) return false;
                if (subheaders.Length >= 3 && H1s.Length >= 8 && H1s.Substring(6, 2) != subheaders[2].ToString("00")) return false;
                if (subheaders.Length >= 4 && H1s.Length >= 10 && H1s.Substring(8, 2) != subheaders[3].ToString("00")) return false;
            }

            return true;
        }

        /// <summary>
        /// True when any element is coded under header 99 with first subheader 00, e.g. "99.00.03".
        /// A bare "99" also passes, since its subheader pair is absent and so is not compared. Null
        /// elements don't match, and every element reached has its dots stripped.
        /// </summary>
        public static bool IsMaterialClassification(this EntityTypeClass[] classifications)
        {
            if (classifications == null) return false;

            return classifications.ToList().Any(Z => Z.IsClassifiedAs(99, 0));
        }


        /// <summary>
        /// Merges the categories of all classifications. Distinct drops a category reached through
        /// several codes or rows, such as OST_Rooms coming from many 9.1 entries. A null array
        /// gives an empty list.
        /// </summary>
        public static List<BuiltInCategory> TranslateToCategory(this EntityTypeClass[] classifications)
        {
            if (classifications == null) return new List<BuiltInCategory>();

            return classifications.SelectMany(X => X.TranslateToCategory()).Distinct().ToList();
        }

        /// <summary>
        /// Resolves one code by trying, in turn, the cache, an exact BuiltInCategory name, and then
        /// the CSV rows or the prefab table. The list returned is the one stored in the cache.
        /// </summary>
        private static IEnumerable<BuiltInCategory> TranslateToCategory(this EntityTypeClass classification)
        {
            // A missing classification or code matches nothing, as in IsClassifiedAs.
            if (classification?.Value == null) return new List<BuiltInCategory>();
            // Value is rewritten on the caller's object to the bare key. This prefix removal is
            // case-sensitive, so "SYDETRO:0505" keeps its prefix in the key, while the regex still
            // accepts it in matching.
            classification.Value = classification.Value.Replace(".", "").Replace("sydeTro:", "");

            if (classifCache.ContainsKey(classification.Value) == false)
            {
                // A value spelled like an enum name in any letter case enters here. Enum.TryParse
                // below is case-sensitive, though, so "ost_walls" fails it and falls through to
                // the code lookup, where its letters fail the regex and an empty list is cached.
                if (Enum.GetNames(typeof(BuiltInCategory)).Any(Z => string.Equals(Z, classification.Value, StringComparison.OrdinalIgnoreCase)))
                {
                    if (Enum.TryParse(classification.Value, out BuiltInCategory category))
                    {
                        // Only an exact spelling is cached, e.g. "OST_Walls" maps to [OST_Walls].
                        // The entry is then read back from the cache.
                        if (classification.Value == category.ToString()) classifCache.Add(classification.Value, new List<BuiltInCategory> { category });
                        return classifCache[classification.Value];
                    }
                }

                // The resource name is the assembly's simple name followed by
                // ".Resources.classifications.csv".
                var assembly = Assembly.GetAssembly(typeof(ClassificationAndTypeTranslator));

                var stream = assembly.GetManifestResourceStream($"{assembly.GetName().Name}.Resources.classifications.csv");

                // When the CSV is embedded it is the only table used and prefab is ignored. The
                // CSV is read again for every key not yet cached.
                if (stream != null)
                {
                    using (var sr = new System.IO.StreamReader(stream))
                    {
                        List<Tuple<string, BuiltInCategory>> source = new List<Tuple<string, BuiltInCategory>>();

                        while (sr.EndOfStream == false)
                        {
                            var line = sr.ReadLine();
                            // Blank lines are skipped. Every other line needs at least two
                            // comma-separated columns, a dotted code and an exact BuiltInCategory
                            // name, with no header row. Enum.Parse throws on an unknown name, and
                            // int.Parse below throws on a non-numeric part; columns past the
                            // second are ignored.
                            if (string.IsNullOrWhiteSpace(line)) continue;

                            var cols = line.Split(',');
                            source.Add(new Tuple<string, BuiltInCategory>(cols[0], (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), cols[1])));
                        }




                        var lista = new List<BuiltInCategory>();



                        foreach (var item in source)
                        {
                            // "9.1.15" becomes [9, 1, 15]. The first number is the H1 and the rest
                            // are subheaders, so a value of "090115", or the shorter "0901", takes
                            // this row's category.
                            var H1s = item.Item1.Split('.').Select(X => int.Parse(X)).ToList();


                            if (classification.IsClassifiedAs(H1s[0], H1s.Skip(1).ToArray())) lista.Add(item.Item2);


                        }
                        // The list is cached even when empty, so a code that matches nothing is
                        // not read against the CSV again.
                        classifCache.Add(classification.Value, lista);
                    }
                }
                else
                {
                    // Same matching as the CSV branch, but against the built-in prefab table.
                    var lista = new List<BuiltInCategory>();

                    foreach (var item in prefab)
                    {
                        var H1s = item.Item1.Split('.').Select(X => int.Parse(X)).ToList();

                        // Repeated categories stay in lista here; the public overload's Distinct
                        // removes them. For example "0901" gathers OST_Rooms from every 9.1 row,
                        // plus OST_Parking from "9.1.4".
                        if (classification.IsClassifiedAs(H1s[0], H1s.Skip(1).ToArray())) lista.Add(item.Item2);
                    }

                    classifCache.Add(classification.Value, lista);
                }
            }

            // Reached for keys that were already cached, and after either table branch has stored
            // its list under this key.
            return classifCache[classification.Value];
        }

    }
}
