/*
 * Holds one line of dialogue and renders it for display. The speaker may be the placeholder
 * "Asker" or "Answer", which the display properties resolve to the attached GeneralData, and the
 * content may be a format string whose arguments come from those same two generals. Asker and
 * Answer must be set before a placeholder is rendered.
 */
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameObjects.GameData;

namespace SanguoSeason.GameObjects
{
    public class Dialogue
    {
        /// <summary>
        /// CurrentIndex, EventPlayID, PopUpBasic, Asker and Answer are not set here and start at
        /// their defaults.
        /// </summary>
        public Dialogue(int index, string speaker, string content, string contentParams = null, int  speakIndex = 0)
        {
            Index = index;
            Speaker = speaker;
            Content = content;
            ContentParams = contentParams;
            SpeakIndex = speakIndex;
        }

        public int Index { get; set; }
        public int CurrentIndex { get; set; }
        public string Speaker { get; set; }
        public string Content { get; set; }
        public string ContentParams { get; set; }
        public int SpeakIndex { get; set; }
        public string EventPlayID { get; set; }
        public PopUpBasic PopUpBasic { get; set; }

        public GeneralData Asker { get; set; }
        public GeneralData Answer { get; set; }

        /// <summary>
        /// show general name
        /// </summary>
        public string SpeakerFull
        {
            // Any speaker other than the two placeholders is shown as given.
            get { return Speaker == "Asker" ? Asker.Name : Speaker == "Answer" ? Answer.Name : Speaker; }
        }

        public string SpeakerFull2
        {
            get
            {
                if (Speaker == "Asker")
                {
                    // English sessions use the GeneralData's own Name; other sessions use the Name
                    // of its General.
                    return Session.IsEnglish ? Asker.Name : Asker.General.Name;
                }
                else if (Speaker == "Answer")
                {
                    return Session.IsEnglish ? Answer.Name : Answer.General.Name;
                }
                else
                    return Speaker;
            }
        }

        public string ContentFull
        {
            get
            {
                if (ContentParams != null && ContentParams.Length > 0)
                {
                    // Each comma-separated token "Asker" or "Answer" adds one format argument, in
                    // order. Other tokens add nothing, so later arguments shift down. For example,
                    // Content "{0} meets {1}" with ContentParams "Answer,Asker" puts the answerer
                    // first.
                    string[] ss = ContentParams.Split(',');
                    System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
                    foreach (var s in ss)
                    {
                        if (s == "Asker")
                            list.Add(Session.IsEnglish ? Asker.General.English : Asker.General.NameStyle);
                        if (s == "Answer")
                            list.Add(Session.IsEnglish ? Answer.General.English : Answer.General.NameStyle);
                    }
                    // If Content refers to an index past the collected arguments, string.Format
                    // throws a FormatException.
                    return string.Format(Content, list.ToArray());
                }
                else
                    return Content;
            }
        }
    }
}
