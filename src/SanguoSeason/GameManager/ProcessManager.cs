/*
 * Offline content-maintenance helpers that load, normalise and rewrite the game's data files and
 * generate derived assets. Most methods read or replace the shared Session state (Session.GameData
 * or Session.Singleton.GameDataExpand) and then serialise it back to disk. Data files are usually
 * written twice, as XML and as JSON with the ".jso" extension, and JSON copies also go to the
 * bin\Win\Content output folder. Text tools scan source and content files to build Messages.txt, a
 * deduplicated character list. ProcessTextures re-encodes images through the graphics device.
 * Several methods need Session data to be loaded first, for example by ProcessGameData or
 * ProcessGameDataExpand.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

using SeasonTools = SanguoSeason.Tools.SeasonTools;
using WebTools = SanguoSeason.Tools.WebTools;
using SimpleSerializer = SanguoSeason.Tools.SimpleSerializer;
using DegreeType = SanguoSeason.GameObjects.GameData.DegreeType;
using GameData = SanguoSeason.GameObjects.GameData.GameData;
using GameType = SanguoSeason.GameObjects.GameData.GameType;
using SoldierType = SanguoSeason.GameObjects.GameData.SoldierType;
using SkillCategory = SanguoSeason.GameObjects.GameData.SkillCategory;
using TreasureType = SanguoSeason.GameObjects.GameData.TreasureType;
using City = SanguoSeason.GameObjects.GameData.City;
using Treasure = SanguoSeason.GameObjects.GameData.Treasure;
using Skill = SanguoSeason.GameObjects.GameData.Skill;
using General = SanguoSeason.GameObjects.GameData.General;
using Hero = SanguoSeason.GameObjects.GameData.Hero;
using CityType = SanguoSeason.GameObjects.GameData.CityType;
using TreasureCategory = SanguoSeason.GameObjects.GameData.TreasureCategory;
using GameDataExpand = SanguoSeason.GameObjects.GameDataExpand.GameDataExpand;
using CityData = SanguoSeason.GameObjects.GameDataExpand.CityData;
using GeneralData = SanguoSeason.GameObjects.GameDataExpand.GeneralData;
using SkillOwner = SanguoSeason.GameObjects.GameDataExpand.SkillOwner;
using TreasureOwner = SanguoSeason.GameObjects.GameDataExpand.TreasureOwner;
using SeasonContracts;

namespace SanguoSeason.GameManager
{
    /// <summary>
    /// Stateless static class: every method works on Session, SeasonBase.Current file helpers or
    /// paths under SeasonBase.Current.SolutionDir, so the order of calls decides which data a
    /// method sees.
    /// </summary>
    public static class ProcessManager
    {
        private static void GameDataExtra()
        {
            // Joins the Name of every city in Session.GameData.CityList with no separator; needs
            // Session.GameData loaded, or the access throws.
            var cn = string.Join("", Session.GameData.CityList.Select(ci => ci.Name));
        }

        private static void ImportGens()
        {
        }

        /// <summary>
        /// Builds an OLE DB connection string for an Excel workbook, choosing the provider by
        /// workbook format.
        /// </summary>
        private static string GetStr()
        {
            // With type fixed to "2007", the ACE 12.0 branch below is the one returned.
            string type = "2007";
            string filePath = "C:\\Users\\devuser\\Desktop\\WebSite\\人物資料大全 - 纯武将.xlsx";
            string connStr = string.Empty;
            if (type == "2003")
            {
                connStr = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + filePath + ";Extended Properties=Excel 8.0 ;"; //2003版excel
            }
            else
            {
                // HDR=NO treats the first sheet row as data rather than column names, and IMEX=1
                // asks the driver to read mixed-type columns as text.
                connStr = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + filePath + ";Extended Properties=\"Excel 12.0;HDR=NO;IMEX=1\"";//2007版excel 
            }
            return connStr;
        }

        private static void GameDataExpandExtra()
        {
            // Delegates to Session.UnionCityList with false; it is called only for Battle-type
            // data from ProcessGameDataExpand.
            Session.UnionCityList(false);
        }

        /// <summary>
        /// Adds two fixed groups of cities if they are missing, then replaces null or stale owner
        /// lists in the loaded GameDataExpand with empty or filtered lists.
        /// </summary>
        public static void ProcessEveryGameDataExpand()
        {
            string[] chinaArr = new string[] { "Julu", "Henei" };

            string[] nanyueArr = new string[] { "Jianan", "Nanhai", "Hepu", "Jiaozhi", "Jianning", "Yongchang", "Yunnan", "Yazhou" };

            // The first name of each group acts as the marker: if "Julu" exists, the whole first
            // group is taken as present and none of it is added again, even if "Henei" is absent.
            var city = Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(ci => ci.Name == "Julu");
            if (city == null)
            {
                foreach (string name in chinaArr)
                {
                    // Every added city gets the same starting values, e.g. 20000 population, 600
                    // cavalry, 500 of each other troop type, 80 morale and 10000 provender.
                    city = new CityData()
                    {
                        Name = name,
                        Population = 20000,
                        CavalryMan = 600,
                        FootMan = 500,
                        BowMan = 500,
                        Soldier = 500,
                        Morale = 80,
                        Provender = 10000,
                        CityDefence = 50,
                        WaterControl = 50,
                        PublicSecurity = 50,
                        Agriculture = 50,
                        Commerce = 60,
                        Technology = 20,
                        Credit = 80,
                        SkillCurrent = 100
                    };
                    Session.Singleton.GameDataExpand.CityDataList.Add(city);
                }
            }

            // Same marker check for the second group: only the absence of "Jianan" triggers adding
            // all eight cities.
            city = Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(ci => ci.Name == "Jianan");
            if (city == null)
            {
                foreach (string name in nanyueArr)
                {
                    city = new CityData()
                    {
                        Name = name,
                        Population = 20000,
                        CavalryMan = 600,
                        FootMan = 500,
                        BowMan = 500,
                        Soldier = 500,
                        Morale = 80,
                        Provender = 10000,
                        CityDefence = 50,
                        WaterControl = 50,
                        PublicSecurity = 50,
                        Agriculture = 50,
                        Commerce = 60,
                        Technology = 20,
                        Credit = 80,
                        SkillCurrent = 100
                    };
                    Session.Singleton.GameDataExpand.CityDataList.Add(city);
                }
            }

            // NullToEmptyList is used here so that later code can enumerate GeneralList without a
            // null check.
            Session.Singleton.GameDataExpand.GeneralList = Session.Singleton.GameDataExpand.GeneralList.NullToEmptyList();

            // Assumes GeneralDataList itself is not null; only the per-general lists are
            // normalised here.
            foreach (var ged in Session.Singleton.GameDataExpand.GeneralDataList)
            {
                ged.SkillOwnerList = ged.SkillOwnerList.NullToEmptyList();
                ged.TreasureOwnerList = ged.TreasureOwnerList.NullToEmptyList();
            }
            if (Session.Singleton.GameDataExpand.CountryList != null && Session.Singleton.GameDataExpand.CountryList.Count > 0)
            {
                foreach (var cou in Session.Singleton.GameDataExpand.CountryList)
                {
                    if (cou != null && cou.TreasureOwnerList != null && cou.TreasureOwnerList.Count > 0)
                        cou.TreasureOwnerList = cou.TreasureOwnerList.Where(tr => tr.Treasure != null).NullToEmptyList();
                    else
                        cou.TreasureOwnerList = new List<TreasureOwner>();
                }
            }
            if (Session.Singleton.GameDataExpand.CityDataList != null && Session.Singleton.GameDataExpand.CityDataList.Count > 0)
            {
                foreach (var cou in Session.Singleton.GameDataExpand.CityDataList)
                {
                    if (cou != null && cou.TreasureOwnerList != null && cou.TreasureOwnerList.Count > 0)
                    {

                        int old = cou.TreasureOwnerList.Count;
                        // Same null-Treasure filter for cities; old keeps the count from before
                        // the filter so it can be compared after it.
                        cou.TreasureOwnerList = cou.TreasureOwnerList.Where(tr => tr.Treasure != null).NullToEmptyList();
                        if (old != cou.TreasureOwnerList.Count)
                        {
                        }
                    }
                    else
                        cou.TreasureOwnerList = new List<TreasureOwner>();
                }
            }
            if (Session.Singleton.GameDataExpand.GeneralDataList != null && Session.Singleton.GameDataExpand.GeneralDataList.Count > 0)
            {
                foreach (var cou in Session.Singleton.GameDataExpand.GeneralDataList)
                {
                    if (cou != null && cou.TreasureOwnerList != null && cou.TreasureOwnerList.Count > 0)
                        cou.TreasureOwnerList = cou.TreasureOwnerList.Where(tr => tr.Treasure != null).NullToEmptyList();
                    else
                        cou.TreasureOwnerList = new List<TreasureOwner>();
                }
            }

        }

        /// <summary>
        /// Reloads GameData and the hero file from the source Content folder, deduplicates the
        /// characters in the two message files, and writes both data objects back in XML and JSON
        /// form.
        /// </summary>
        public static void ProcessGameData()
        {
            // Replaces Session.GameData with what is in GameData.xml, and the rest of this method
            // works on that freshly read object.
            Session.GameData = SimpleSerializer.DeserializeXML<GameData>(SeasonBase.Current.ReadAllText(SeasonBase.Current.SolutionDir+"SanguoSeason\\Content\\GameData.xml"));
            var hero = SimpleSerializer.DeserializeXML<Hero>(SeasonBase.Current.ReadAllText(SeasonBase.Current.SolutionDir + "SanguoSeason\\Content\\GameData_Liu Bei.xml"));

            var fs = new string[]{"Messages.txt","MessagesL.txt"};
            foreach (var f in fs)
            {
                // These message files live in the SanguoSeason.Content folder, not in
                // SanguoSeason\Content like the data files.
                var uri = SeasonBase.Current.SolutionDir + string.Format("SanguoSeason.Content\\{0}", f);
                var t1 = SeasonBase.Current.ReadAllText(uri);
                var t2=t1.ToArray();
                var t3 = new List<char>();
                // Keeps each character's first occurrence in original order and skips the one
                // character named in the condition; for "ABAC" the result is "ABC". List.Contains
                // makes this quadratic in the number of distinct characters.
                foreach(var t in t2)
                {
                    if(!t3.Contains(t)&&t.ToString()!="实")
                        t3.Add(t);
                }
                t1 = string.Join("", t3.ToArray());
                // Overwrites the message file in place with the deduplicated text.
                SeasonBase.Current.WriteAllText(uri, t1);
            }

            GameDataExtra();

            var d1 = SimpleSerializer.SerializeXML(Session.GameData);
            // The three flags passed to SerializeJson are the same in every JSON write in this
            // class, so all .jso files are produced the same way.
            var d2 = SimpleSerializer.SerializeJson(Session.GameData, true, false, true);

            var d3 = SimpleSerializer.SerializeXML(hero);
            var d4 = SimpleSerializer.SerializeJson(hero, true, false, true);


            SeasonBase.Current.WriteAllText(SeasonBase.Current.SolutionDir + "SanguoSeason\\Content\\GameData.xml", d1);
            SeasonBase.Current.WriteAllText(SeasonBase.Current.SolutionDir + "SanguoSeason\\Content\\GameData.jso", d2);
            // The JSON copy is also written into bin\Win\Content so the built output picks up the
            // change without another build step.
            SeasonBase.Current.WriteAllText(SeasonBase.Current.SolutionDir + "SanguoSeason\\bin\\Win\\Content\\GameData.jso", d2);

            SeasonBase.Current.WriteAllText(SeasonBase.Current.SolutionDir + "SanguoSeason\\Content\\GameData_Liu Bei.xml", d3);
            SeasonBase.Current.WriteAllText(SeasonBase.Current.SolutionDir + "SanguoSeason\\Content\\GameData_Liu Bei.jso", d4);
            SeasonBase.Current.WriteAllText(SeasonBase.Current.SolutionDir + "SanguoSeason\\bin\\Win\\Content\\GameData_Liu Bei.jso", d4);
        }

        /// <summary>
        /// Loads the named GameDataExpand file into the Session, preferring XML over JSON, and
        /// rewrites it in both formats.
        /// </summary>
        public static void ProcessGameDataExpand(string name)
        {
            var uri = SeasonBase.Current.SolutionDir + "SanguoSeason\\Content\\GameDataExpand-" + name + ".xml";
            if (SeasonBase.Current.FileExists(uri))
            {
                var data = SeasonBase.Current.ReadAllText(uri);
                Session.Singleton.GameDataExpand = SimpleSerializer.DeserializeXML<GameDataExpand>(data);
            }
            else
            {
                // Fallback when no XML exists: swaps the extension to ".jso"; if that file is also
                // missing, the read is left to ReadAllText.
                uri = uri.Replace(".xml", ".jso");
                var data = SeasonBase.Current.ReadAllText(uri);
                Session.Singleton.GameDataExpand = SimpleSerializer.DeserializeJson<GameDataExpand>(data,true,true);
            }

            // Only Battle-type data runs the extra city merge before saving, so other game types
            // are saved unchanged apart from the format round trip.
            if (Session.Singleton.GameDataExpand.GameType == GameType.Battle)
                GameDataExpandExtra();             

            var d1 = SimpleSerializer.SerializeXML(Session.Singleton.GameDataExpand);
            var d2 = SimpleSerializer.SerializeJson(Session.Singleton.GameDataExpand, true, false, true);

            SeasonBase.Current.WriteAllText(SeasonBase.Current.SolutionDir + "SanguoSeason\\Content\\GameDataExpand-" + name + ".xml", d1);
            SeasonBase.Current.WriteAllText(SeasonBase.Current.SolutionDir + "SanguoSeason\\Content\\GameDataExpand-" + name + ".jso", d2);

            // Only the JSON form is copied into the bin\Win\Content output folder; the XML stays
            // in the source tree.
            SeasonBase.Current.WriteAllText(SeasonBase.Current.SolutionDir + "SanguoSeason\\bin\\Win\\Content\\GameDataExpand-" + name + ".jso", d2);
        }

        /// <summary>
        /// Sets each treasure's Price to 100 per degree, e.g. TreasureDegree 3 gives a Price of
        /// 300; it needs Session.GameData loaded.
        /// </summary>
        public static void ProcessPrice()
        {
            foreach (var tr in Session.GameData.TreasureList)
            {
                tr.Price = tr.TreasureDegree * 100;
            }
        }

        public static void CheckCharacter()
        {
            // Joins name, style name and comment of every general into one string, so all their
            // characters can be checked.
            var d = string.Join(" ", Session.GameData.GeneralList.Select(ge => ge.Name + ge.NameStyle + ge.Comment));
            char[] cm = d.ToCharArray();

            // Keeps characters that are missing from the LightAncient character set, separated by
            // spaces.
            var cs = string.Join(" ", cm.Where(ch => !CoreGame.Current.LightAncient.Characters.Contains(ch)));
        }

        public static void CheckAvatarFile()
        {
            // Selects generals with no PNG file named after their English field under
            // Content\Textures\Avatars\General.
            var d = Session.GameData.GeneralList.Where(ge => !SeasonBase.Current.FileExists(SeasonBase.Current.ApplicationUrl + "Content\\Textures\\Avatars\\General" + "\\" + ge.English + ".png"));
        }

        /// <summary>
        /// Collects every distinct character used in .cs, .xml and .txt files under the
        /// SanguoSeason folder, and writes them sorted to Messages.txt in the content folder.
        /// </summary>
        public static void ProcessTxt()
        {
            // Characters listed in b are left out of the collected set.
            var b = "叁实喑坂咤堇帻捭汜涂礴糅荥镔雳鞅髯鬣鲭麾黯敎災";

            string[] fs = SeasonBase.Current.GetFiles(SeasonBase.Current.SolutionDir + "SanguoSeason") .Where(c =>c.ToLower().EndsWith(".cs") ||
                c.ToLower().EndsWith(".xml") ||
                c.ToLower().EndsWith(".txt")).ToArray();
            var lc = new List<char>();
            foreach (var file in fs)
            {
                // Any path containing "chinesecodes" in any letter case is skipped entirely.
                if (file.ToLower().Contains("chinesecodes"))
                    continue;

                var lines = SeasonBase.Current.ReadAllLines(file);
                foreach (var line in lines)
                {
                    // Whole-line comments and #region lines add no characters.
                    if (line.Trim().StartsWith("//") || line.Trim().StartsWith("#region"))
                        continue;
                    char[] cms = line.ToCharArray();
                    if (line.Contains("//"))
                    {
                        // A trailing comment is cut off only when the line has no quote, or its
                        // first quote comes at or after the first "//"; in var s = "a//b"; the
                        // quote comes first, so the whole line is kept.
                        if (!(line.Contains("\"")) || line.IndexOf("\"") >= line.IndexOf("//"))
                        {
                            cms = line.Substring(0, line.LastIndexOf("//")).ToCharArray();
                        }
                    }

                    foreach (var cm in cms)
                    {
                        if (b.Contains(cm.ToString()))
                            continue;

                        if (!lc.Contains(cm))
                            lc.Add(cm);
                    }
                }
            }

            
            // Sorting orders characters by UTF-16 code value; CR and LF are appended after
            // sorting, so they always end the file.
            lc.Sort();
            lc.Add('\r');
            lc.Add('\n');

            var d = string.Join("", lc.ToArray());
            var uri = SeasonBase.Current.SolutionDir + "SanguoSeason.Content\\Messages.txt"; 
            SeasonBase.Current.WriteAllText(uri, d);           
        }

        /// <summary>
        /// Rebuilds GeneralDataList from scratch from each city's comma-separated Generals string,
        /// giving every general fixed starting stats and three random skills.
        /// </summary>
        public static void ProcessGenerals()
        {
            // Clearing first means generals added earlier, with their skills and treasures, are
            // discarded.
            Session.Singleton.GameDataExpand.GeneralDataList.Clear();
            foreach (var city in Session.Singleton.GameDataExpand.CityDataList)
            {
                // Split never returns null and always yields at least one element, so blank pieces
                // such as the one in "A,,B" are handled by the IsNullOrEmpty check below.
                var generalNames = city.Generals.Split(',');
                if (generalNames != null && generalNames.Length > 0)
                {
                    int index = 0;
                    foreach (var generalName in generalNames)
                    {
                        if (string.IsNullOrEmpty(generalName.Trim()))
                            continue;
                        var general = new GeneralData()
                        {
                            Name = generalName.Trim(),
                            Credit = 70,
                            Degree = DegreeType.General.ToString(),
                            Emperor = city.Emperor,
                            Fealty = 70,
                            Health = 70,
                            Index = index,
                            SoldierMorale = 70,
                            SoldierNumber = 100,
                            SoldierType = SoldierType.CavalryMan
                        };
                        // GetRandomList picks 3 skills from all skills except Stunt ones, and each
                        // becomes a SkillOwner tying the skill name to this general.
                        general.SkillOwnerList = Tools.GenericTools.GetRandomList(Session.GameData.SkillList.Where(ge => ge.SkillCategory != SkillCategory.Stunt).NullToEmptyList(), 3).Select(sk => new SkillOwner(sk.Name, general.Name)).ToList();

                        // The general whose name equals the city's Owner also gets TurboSpeed, so
                        // city owners have four skills.
                        if (city.Owner == general.Name)
                        {
                            general.SkillOwnerList.Add(new SkillOwner("TurboSpeed", general.Name));
                        }
                        Season.Sleep(20);
                        Session.Singleton.GameDataExpand.GeneralDataList.Add(general);
                    }
                }
            }
        }

        /// <summary>
        /// Reads Treasure.txt line by line and sets the treasure list of the city named at the
        /// start of each line.
        /// </summary>
        public static void ProcessTreasure()
        {
            foreach (var line in SeasonBase.Current.LoadTexts("Treasure.txt"))
            {
                // Processing stops at the first blank line, so lines after it are ignored.
                if (string.IsNullOrEmpty(line.Trim()))
                    break;

                // Separators include space, tab, the two-character "/t", full-width parentheses,
                // hyphen and the enumeration comma, so a line such as city（a、b） splits into city,
                // a, b.
                var ss = line.Split(new string[] { " ", "\t", "/t", "（", "）", "-" ,"、"}, StringSplitOptions.None).RemoveEmptyEntryAndTrim();
                if (ss != null && ss.Length > 0)
                {
                    var city = ss[0];
                    // The first token is matched against ViewName, the display name, not against
                    // Name.
                    var cityData = Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(ci=>ci.ViewName== city);
                    if (cityData != null)
                    {
                        // The city's old list is cleared before refilling, so a line replaces and
                        // does not add to earlier treasures.
                        cityData.TreasureOwnerList.Clear();

                        foreach (var sss in ss)
                        {
                            if (sss != city)
                            {
                                // Tokens are matched against Treasure.Name, but the owner entry
                                // stores the English name; tokens with no matching treasure are
                                // ignored silently.
                                var treasure = Session.GameData.TreasureList.FirstOrDefault<Treasure>(tr => tr.Name == sss);
                                if (treasure != null)
                                {
                                    cityData.TreasureOwnerList.Add(new TreasureOwner() { Amount =1,Name = treasure.English });
                                }
                            }
                        }
                    }
                    else
                    {
                        WebTools.TakeWarnMsg("城池宝物处理失败:" + city,"ProcessTreasure:", null);
                    }
                }
            }
        }
        /// <summary>
        /// Re-encodes each PNG and JPG under SanguoSeason.Content\Textures into the same relative
        /// path under SanguoSeason\Content; needs Season.GraphicsDevice to be ready.
        /// </summary>
        public static void ProcessTextures()
        {
            string path = SeasonBase.Current.SolutionDir +"SanguoSeason.Content\\Textures";
            string[] fileList = SeasonBase.Current.GetFiles(path);
            foreach (var f in fileList)
            {
                var extension = System.IO.Path.GetExtension(f).ToLower();
                if (extension == ".png" || extension == ".jpg")
                {                   
                    var nn1 = System.IO.Path.GetDirectoryName(f);
                    // Maps the source folder to the target content folder and creates it if
                    // needed, so the writes below have a folder to go into.
                    nn1= nn1.Replace("SanguoSeason.Content", "SanguoSeason\\Content");
                    if (!SeasonBase.Current.DirectoryExists(nn1))
                    {
                        SeasonBase.Current.DirectoryCreateDirectory(nn1);
                    }
                    var nn2 = f.Replace(SeasonBase.Current.SolutionDir + "SanguoSeason\\", "");
                    var streamIn = SeasonBase.Current.FileOpenWrite(f,false);
                    // Decoding goes through the graphics device, so the saved images are exactly
                    // what the game would load.
                    var textureIn = Texture2D.FromStream(Season.GraphicsDevice, streamIn);
                    if (textureIn != null)
                    {
                        var u = f.Replace("SanguoSeason.Content", "SanguoSeason\\Content");
                        // Any existing target file is deleted before a new stream is opened for
                        // writing.
                        SeasonBase.Current.FileDelete(u);

                        if (extension == ".png")
                        {
                            // PNGs have premultiplied alpha applied before saving; JPGs are saved
                            // as decoded.
                            SeasonTools.PreMultiplyAlphas(textureIn);
                            var streamOut = SeasonBase.Current.FileOpenWrite(u, true);
                            textureIn.SaveAsPng(streamOut, textureIn.Width, textureIn.Height);
                            streamOut.Dispose();
                        }
                        else if (extension == ".jpg")
                        {
                            var streamOut = SeasonBase.Current.FileOpenWrite(u, true);
                            textureIn.SaveAsJpeg(streamOut,textureIn.Width,textureIn.Height);  
                            streamOut.Dispose();
                        }                                              
                    }
                    // The input stream is disposed whether or not decoding gave a texture.
                    streamIn.Dispose();
                }
            }
        }

        /// <summary>
        /// Loads a fixed GameDataExpand file into the Session, replacing any loaded state, and
        /// returns an HTML table of each city's display name and type with two empty columns.
        /// </summary>
        public static string GetCityHtml()
        {
            var html = "<table><tr><td>名称</td><td>类型</td><td>參考一</td><td>參考二</td></tr>";
            var data = SeasonBase.Current.ReadAllText(SeasonBase.Current.SolutionDir +"SanguoSeason\\Content\\GameDataExpand-Liu Bei-1.xml");
            Session.Singleton.GameDataExpand = SimpleSerializer.DeserializeXML<GameDataExpand>(data);
            foreach (var city in Session.Singleton.GameDataExpand.CityDataList)
            {
                html += string.Format("<tr><td>{0}</td><td>{1}</td><td></td><td></td></tr>", city.ViewName, city.City.CityType);
            }
            html += "</table>";
            return html;
        }

        /// <summary>
        /// Builds an HTML table with one row per treasure type, listing its treasures in five tier
        /// columns that each cover two degree values.
        /// </summary>
        public static string GetTreasureHtml()
        {
            var html = "<table><tr><td>类型</td><td>名称</td><td>初级</td><td>进阶</td><td>名家</td><td>稀世</td><td>神器</td></tr>";
            // Types are taken in order of their first appearance after sorting by category, so
            // rows are grouped by category.
            foreach (var typeGroup in Session.GameData.TreasureList.OrderBy(tr=>tr.TreasureCategory).Select(tr => tr.TreasureType).Distinct())
            {
                var groupList = Session.GameData.TreasureList.Where(tr => tr.TreasureType == typeGroup).OrderBy(tr=>tr.TreasureDegree);
                // Tier columns pair degrees 1-2, 3-4, 5-6, 7-8 and 9-10; a degree-4 treasure
                // appears in the second column as English(Name), and degrees outside 1-10 show in
                // no column.
                string a = string.Join(", ", groupList.Where(tr => tr.TreasureDegree == 1 || tr.TreasureDegree == 2).Select(tr => tr.English + "(" + tr.Name + ")").ToArray());
                string b = string.Join(", ", groupList.Where(tr => tr.TreasureDegree == 3 || tr.TreasureDegree == 4).Select(tr => tr.English + "(" + tr.Name + ")").ToArray());
                string c= string.Join(", ", groupList.Where(tr => tr.TreasureDegree == 5 || tr.TreasureDegree == 6).Select(tr => tr.English + "(" + tr.Name + ")").ToArray());
                string d = string.Join(", ", groupList.Where(tr => tr.TreasureDegree == 7 || tr.TreasureDegree == 8).Select(tr => tr.English + "(" + tr.Name + ")").ToArray());
                string e = string.Join(", ", groupList.Where(tr => tr.TreasureDegree == 9 || tr.TreasureDegree == 10).Select(tr => tr.English + "(" + tr.Name + ")").ToArray());
                // groupList.First() cannot be empty here, because typeGroup was taken from an
                // existing treasure.
                html += string.Format("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td><td>{6}</td>", groupList.First().TreasureCategory, typeGroup,a, b,c,d,e);
            }
            html += "</table>";
            return html;
        }

        /// <summary>
        /// Builds Messages.txt from Messages2.txt followed by every CJK ideograph found in
        /// StoryManager.cs and GameData.xml, keeping each character's first occurrence.
        /// </summary>
        public static void GatherCharacters()
        {
            var sb = new StringBuilder();

            // The pattern matches one character from U+4E00 to U+9FA5, the basic CJK ideograph
            // range; each character is tested on its own below.
            var regex = new Regex("^[一-龥]$");

            var text = SeasonBase.Current.ReadAllText(SeasonBase.Current.SolutionDir +"SanguoSeason\\GameManager\\StoryManager.cs");
            var text2 = SeasonBase.Current.ReadAllText(SeasonBase.Current.SolutionDir + "SanguoSeason\\Content\\GameData.xml");
            text += text2;

            for (int i = 0; i < text.Length; i++)
            {
                var ss1 = text.Substring(i, 1);
                var a = regex.IsMatch(ss1);
                if (a)
                {
                    sb.Append(ss1);
                }
            }
            var ss2 = sb.ToString();

       
 
            var dic = new Dictionary<char, char>();
            var sb2 = new StringBuilder();
            // Messages2.txt content comes first and is not filtered by the regex, so any of its
            // characters, including non-Chinese ones, are kept.
            var ss3= SeasonBase.Current.ReadAllText(SeasonBase.Current.SolutionDir + "SanguoSeason.Content\\Messages2.txt")+ss2;
            foreach(var s in ss3.ToCharArray())
            {
                // The dictionary serves as a seen-set with O(1) lookups; a character's first
                // appearance decides its position in the output.
                if(!dic.ContainsKey(s))
                {
                    dic.Add(s, s);
                    sb2.Append(s.ToString());
                }
            }

            var ss4 = sb2.ToString();
            SeasonBase.Current.WriteAllText(SeasonBase.Current.SolutionDir + "SanguoSeason.Content\\Messages.txt", ss4);
        }

        /// <summary>
        /// Loads GameDataExpand-&lt;name&gt; with the format chosen by name's extension (.xml, .bin
        /// or .jso); any other extension leaves the Session data unchanged.
        /// </summary>
        public static void ReadGameDataExpand(string name)
        {
            var uri = SeasonBase.Current.SolutionDir + "SanguoSeason\\Content\\GameDataExpand-" + name;
            if(name.EndsWith(".xml"))
            {
                var data = SeasonBase.Current.ReadAllText(uri);
                Session.Singleton.GameDataExpand = SimpleSerializer.DeserializeXML<GameDataExpand>(data);
                return;
            }
            if (name.EndsWith(".bin"))
            {
                var data = SeasonBase.Current.ReadAllBytes(uri);
                Session.Singleton.GameDataExpand = SimpleSerializer.DeserializeBinary<GameDataExpand>(data);
                return;
            }
            if (name.EndsWith(".jso"))
            {
                var data = SeasonBase.Current.ReadAllText(uri);
                Session.Singleton.GameDataExpand = SimpleSerializer.DeserializeJson<GameDataExpand>(data,true,true);
            }
        }

        /// <summary>
        /// Writes the current Session GameDataExpand as XML and JSON under SanguoSeason\Content,
        /// without the bin copy made by ProcessGameDataExpand.
        /// </summary>
        public static void WriteGameDataExpand(string name)
        {
            // Removes each known extension wherever it occurs, so "x.xml" and "x" both give the
            // base name "x".
            name = name.Replace(".xml","").Replace(".bin", "").Replace(".jso", "");
            var d3 = SimpleSerializer.SerializeXML(Session.Singleton.GameDataExpand);
            var d4 = SimpleSerializer.SerializeJson(Session.Singleton.GameDataExpand, true, false, true);

            SeasonBase.Current.WriteAllText(SeasonBase.Current.SolutionDir + "SanguoSeason\\Content\\GameDataExpand-" + name + ".xml", d3);
            SeasonBase.Current.WriteAllText(SeasonBase.Current.SolutionDir + "SanguoSeason\\Content\\GameDataExpand-" + name + ".jso", d4);

        }
    }
}
