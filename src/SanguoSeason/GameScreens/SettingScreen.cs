/*
 * Shows and changes the game settings. The language, display mode and resolution buttons each
 * write the change, apply it and save it at once; RefreshSelected then marks the buttons that
 * match the new values. The two volume numbers are copied into Setting.Current on each HandleInput
 * and saved only when the screen exits. SetPosition picks a base offset from the current
 * resolution and places the buttons from it, while the volume controls get posBase as an offset in
 * HandleInput and Draw. Input waits half a second after entry.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SanguoSeason.GamePanels;
using SanguoSeason.GameManager;

namespace SanguoSeason.GameScreens
{
    /// <summary>
    /// Game settings: language, music and sound volume, display mode and resolution. Every change
    /// goes into Setting.Current and is written with Setting.Save.
    /// </summary>
    class SettingScreen : MenuBaseScreen
    {
        /// <summary>
        /// The exact strings compared with Session.Resolution in SetPosition and RefreshSelected,
        /// also used as button IDs.
        /// </summary>
        static readonly string[] resolutions = new string[] { "800*480", "960*640", "1136*640", "1024*768" };

        /// <summary>
        /// Offset of the whole layout for the current resolution, set by SetPosition.
        /// </summary>
        Vector2 posBase;

        ButtonTexture btSimplified;
        ButtonTexture btTraditional;
        ButtonTexture btFull;
        ButtonTexture btWindow;
        /// <summary>
        /// One button per entry of resolutions, in the same order.
        /// </summary>
        List<ButtonTexture> btResolutions;

        // Positioned from posBase, which Update and Draw pass in.
        NumericSetTexture nstMusic;
        NumericSetTexture nstSound;

        public SettingScreen()
        {
            seasonTitle = "游戏设置";
            // Volumes are saved once on leaving, not on every step of the sliders.
            Exiting += (sender, e) => { Setting.Save(); };
        }

        public override void LoadContent()
        {
            btSimplified = CreateButton("简体");
            btSimplified.OnButtonPress += (sender, e) => ChangeLanguage("简体");
            btTraditional = CreateButton("繁体");
            // The stored value is "传统" while the label is "繁体".
            btTraditional.OnButtonPress += (sender, e) => ChangeLanguage("传统");

            // Range 0 to 100, since MaxNumber and AllowNumber are both 100. It starts from the
            // saved volume, uses the narrow layout and shows no "/100"; MusicVolume must hold a
            // value here, or .Value throws.
            nstMusic = new NumericSetTexture(0, 100, 100, Setting.Current.MusicVolume.Value, new Vector2(160, 172), true) { DisNumber = false, NumColor = Color.Black };
            nstSound = new NumericSetTexture(0, 100, 100, Setting.Current.SoundVolume.Value, new Vector2(160, 226), true) { DisNumber = false, NumColor = Color.Black };

            btFull = CreateButton("全屏");
            btFull.OnButtonPress += (sender, e) => ChangeDisplayMode("Full");
            btWindow = CreateButton("窗口");
            btWindow.OnButtonPress += (sender, e) => ChangeDisplayMode("Window");

            btResolutions = new List<ButtonTexture>();
            foreach (var r in resolutions)
            {
                var bt = CreateButton(r);
                bt.ID = r;
                // The handler reads the ID from the sender, so each button passes its own
                // resolution string.
                bt.OnButtonPress += (sender, e) => ChangeResolution(((ButtonTexture)sender).ID);
                btResolutions.Add(bt);
            }
            // Marks the buttons for the settings as loaded, before the first frame.
            RefreshSelected();
            base.LoadContent();
        }

        ButtonTexture CreateButton(string text)
        {
            return new ButtonTexture("Share\\Button", "Button", Vector2.Zero, null)
            {
                ViewText = text,
                ViewTextColor1 = Color.Black,
                ViewTextColor2 = Color.White,
                ViewTextPos = new Vector2(7, 4)
            };
        }

        void ChangeLanguage(string language)
        {
            // Choosing the current language saves and reloads nothing; it only refreshes the
            // marks.
            if (Setting.Current.Language != language)
            {
                Setting.Current.Language = language;
                Setting.Save();
                // Reloads the text content for the new language after it is saved.
                Session.LoadAncientContent(Setting.Current.Language);
            }
            RefreshSelected();
        }

        void ChangeDisplayMode(string mode)
        {
            Setting.Current.DisplayMode = mode;
            // The new mode is applied before it is saved.
            Session.ApplyGraphics();
            Setting.Save();
            RefreshSelected();
        }

        void ChangeResolution(string resolution)
        {
            // The setter also writes Setting.Current.Resolution.
            Session.Resolution = resolution;
            Session.RealResolution = resolution;
            Session.ApplyGraphics();
            Setting.Save();
            RefreshSelected();
        }

        void RefreshSelected()
        {
            // Both "cn" and "简体" count as simplified; any other value marks the traditional
            // button.
            bool simplified = Setting.Current.Language == "cn" || Setting.Current.Language == "简体";
            btSimplified.Selected = simplified;
            btTraditional.Selected = !simplified;
            btFull.Selected = Setting.Current.DisplayMode == "Full";
            // Any mode other than "Full" marks the window button.
            btWindow.Selected = !btFull.Selected;
            // Only the button whose ID equals Session.Resolution is marked; a resolution not in
            // the list marks none.
            btResolutions.ForEach(bt => bt.Selected = bt.ID == Session.Resolution);
        }

        public override void SetPosition()
        {
            // E.g. at 1136*640 posBase is (73, 26), so the simplified button lands at (233, 138).
            if (Session.Resolution == "800*480")
            {
                posBase = Vector2.Zero;
            }
            else if (Session.Resolution == "960*640")
            {
                posBase = new Vector2(0, 26);
            }
            else if (Session.Resolution == "1136*640")
            {
                posBase = new Vector2(73, 26);
            }
            else
            {
                // Any other resolution, 1024*768 among them, uses (112, 144).
                posBase = new Vector2(112, 144);
            }
            btSimplified.Position = posBase + new Vector2(160, 112);
            btTraditional.Position = posBase + new Vector2(310, 112);
            btFull.Position = posBase + new Vector2(160, 280);
            btWindow.Position = posBase + new Vector2(310, 280);
            for (int i = 0; i < btResolutions.Count; i++)
            {
                // The four buttons sit at x 160, 310, 460 and 610 from posBase, on row 340.
                btResolutions[i].Position = posBase + new Vector2(160 + 150 * i, 340);
            }
            base.SetPosition();
        }

        public override void HandleInput(object sender, float gameTime)
        {
            if (EntryTime > 0.5f)
            {
                btSimplified.Update();
                btTraditional.Update();
                btFull.Update();
                btWindow.Update();
                btResolutions.ForEach(bt => bt.Update());

                int music = 0;
                // NowNumber is set from the constructor on, so Update always overwrites the
                // starting 0 with the current volume.
                nstMusic.Update(posBase, ref music);
                // Written on every HandleInput past the entry wait; the Exiting handler saves it.
                Setting.Current.MusicVolume = music;
                int sound = 0;
                nstSound.Update(posBase, ref sound);
                Setting.Current.SoundVolume = sound;
            }
            base.HandleInput(sender, gameTime);
        }

        public override void Draw()
        {
            // base.Draw runs first so the labels and controls lie over it, and DrawAfter closes
            // the frame.
            base.Draw();
            CacheManager.DrawString(LightAncient, "语言", posBase + new Vector2(60, 118), SeasonColor.DarkRed, false, false);
            CacheManager.DrawString(LightAncient, "音乐", posBase + new Vector2(60, 174), SeasonColor.DarkRed, false, false);
            CacheManager.DrawString(LightAncient, "音效", posBase + new Vector2(60, 228), SeasonColor.DarkRed, false, false);
            CacheManager.DrawString(LightAncient, "显示", posBase + new Vector2(60, 286), SeasonColor.DarkRed, false, false);
            CacheManager.DrawString(LightAncient, "分辨率", posBase + new Vector2(60, 346), SeasonColor.DarkRed, false, false);
            btSimplified.Draw();
            btTraditional.Draw();
            // alpha fades the volume controls together with the screen.
            nstMusic.Draw(posBase, alpha);
            nstSound.Draw(posBase, alpha);
            btFull.Draw();
            btWindow.Draw();
            btResolutions.ForEach(bt => bt.Draw());
            DrawAfter();
        }
    }
}
