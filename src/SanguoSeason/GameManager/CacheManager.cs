using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SanguoSeason.GameManager
{
    /// <summary>
    /// Texture cache and the game's drawing, through CoreGame.Current.spriteBatch (CoreGame.Draw
    /// begins and ends it). An asset "MainMenu\\Background" is Content/Textures/MainMenu/Background.png,
    /// else .jpg; a name with its extension ("Avatars\\General\\Liu Bei.jpg") is that file; a picture
    /// from the user folder is the user file of that name.
    /// </summary>
    public static class CacheManager
    {
        class CacheItem
        {
            public Texture2D Texture;
            public CacheType Type;
        }

        /// <summary>
        /// Guards the caches, which background tasks touch too.
        /// </summary>
        public static object CacheLock = new object();

        /// <summary>
        /// Text as drawn, per font.
        /// </summary>
        public static Dictionary<SpriteFont, Dictionary<string, string>> DicTexts = new Dictionary<SpriteFont, Dictionary<string, string>>();

        static Dictionary<SpriteFont, HashSet<char>> dicChars = new Dictionary<SpriteFont, HashSet<char>>();
        static Dictionary<string, CacheItem> dicTextures = new Dictionary<string, CacheItem>();

        const string UserKey = "User:";

        static SpriteBatch SpriteBatch
        {
            get { return CoreGame.Current.spriteBatch; }
        }

        /// <summary>
        /// The Content file of a texture asset: its path with '/', as written when it has an
        /// extension, else with ".png" or, when there is none, ".jpg".
        /// </summary>
        internal static Stream OpenContentTexture(string asset)
        {
            string path = "Content/Textures/" + asset.Replace('\\', '/');
            if (Path.HasExtension(path))
            {
                return TitleContainer.OpenStream(path);
            }
            try
            {
                return TitleContainer.OpenStream(path + ".png");
            }
            catch (FileNotFoundException)
            {
                return TitleContainer.OpenStream(path + ".jpg");
            }
        }

        /// <summary>
        /// Shared sheets live as long as the game, skill animations as long as their page, the
        /// rest of the sheets as long as their scene.
        /// </summary>
        static CacheType AssetType(string asset)
        {
            if (asset.StartsWith("Share\\") || asset.StartsWith("MainMenu\\"))
            {
                return CacheType.Live;
            }
            if (asset.Contains("\\Skill-"))
            {
                return CacheType.Page;
            }
            return CacheType.Scene;
        }

        static Texture2D GetTexture(string name, bool fromUserFolder, CacheType type)
        {
            string key = fromUserFolder ? UserKey + SeasonBase.UserFileName(name) : name;
            lock (CacheLock)
            {
                CacheItem item;
                if (!dicTextures.TryGetValue(key, out item))
                {
                    // The files hold straight alpha; the game draws with premultiplied alpha blending.
                    using (Stream stream = fromUserFolder ? SeasonBase.Current.LoadUserFileStream(name) : OpenContentTexture(name))
                    {
                        item = new CacheItem
                        {
                            Texture = Texture2D.FromStream(Season.GraphicsDevice, stream, DefaultColorProcessors.PremultiplyAlpha),
                            Type = type
                        };
                    }
                    dicTextures[key] = item;
                }
                return item.Texture;
            }
        }

        static Texture2D GetTexture(string asset)
        {
            return GetTexture(asset, false, AssetType(asset));
        }

        /// <summary>
        /// The first frame of a sprite in a sheet.
        /// </summary>
        static Rectangle SubRectangle(string asset, string subName)
        {
            return Session.TextureRecs[asset + "#" + subName].Recs[0];
        }

        #region Draw
        public static void Draw(string asset, Vector2 position)
        {
            Draw(asset, position, Color.White);
        }

        public static void Draw(string asset, Vector2 position, Color color)
        {
            SpriteBatch.Draw(GetTexture(asset), position, color);
        }

        public static void Draw(string asset, Rectangle destination, Color color)
        {
            SpriteBatch.Draw(GetTexture(asset), destination, color);
        }

        public static void Draw(string asset, Vector2 position, Rectangle? source, Color color)
        {
            SpriteBatch.Draw(GetTexture(asset), position, source, color);
        }

        public static void Draw(string asset, string subName, Vector2 position, Color color)
        {
            Draw(asset, position, SubRectangle(asset, subName), color);
        }

        public static void Draw(string asset, string subName, Vector2 position, Color color, Vector2 scale)
        {
            Draw(asset, position, SubRectangle(asset, subName), color, 0f, SpriteEffects.None, scale);
        }

        public static void Draw(string asset, Vector2 position, Rectangle? source, Color color, SpriteEffects effects, float scale)
        {
            Draw(asset, position, source, color, 0f, effects, new Vector2(scale));
        }

        public static void Draw(string asset, Vector2 position, Rectangle? source, Color color, SpriteEffects effects, Vector2 scale)
        {
            Draw(asset, position, source, color, 0f, effects, scale);
        }

        /// <summary>
        /// Turned by rotation about the top left corner.
        /// </summary>
        public static void Draw(string asset, Vector2 position, Rectangle? source, Color color, float rotation, SpriteEffects effects, Vector2 scale)
        {
            SpriteBatch.Draw(GetTexture(asset), position, source, color, rotation, Vector2.Zero, scale, effects, 0f);
        }
        #endregion

        #region DrawAvatar
        /// <summary>
        /// A picture named with its extension, from Content or (fromUserFolder) the user folder.
        /// </summary>
        public static void DrawAvatar(string path, Vector2 position, Color color)
        {
            DrawAvatar(path, position, color, Vector2.One, null, false);
        }

        public static void DrawAvatar(string path, Vector2 position, Color color, float scale, bool fromUserFolder = false)
        {
            DrawAvatar(path, position, color, new Vector2(scale), null, fromUserFolder);
        }

        public static void DrawAvatar(string path, Vector2 position, Color color, Vector2 scale, Rectangle? source = null, bool fromUserFolder = false)
        {
            SpriteBatch.Draw(GetTexture(path, fromUserFolder, CacheType.Temp), position, source, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// A general's portrait: "" is the default one ("Custom"), "M-Name"/"F-Name" (the avatar
        /// grid) and "Name" are Content's Avatars\General\Name.jpg, and a name with an extension is
        /// a portrait the player made ("Avatar-M-....png"), a user file twice the size of the others.
        /// </summary>
        public static void DrawGeneralAvatar(string avatar, Vector2 position, float alpha, float scale = 1f)
        {
            string name = string.IsNullOrEmpty(avatar) ? "Custom" : avatar;
            if (name.Contains("."))
            {
                DrawAvatar(name, position, Color.White * alpha, scale / 2, true);
            }
            else
            {
                if (name.StartsWith("M-") || name.StartsWith("F-"))
                {
                    name = name.Substring(2);
                }
                DrawAvatar("Avatars\\General\\" + name + ".jpg", position, Color.White * alpha, scale, false);
            }
        }
        #endregion

        #region DrawString
        // The two flags of the callers' forms: every DrawString call passes false and CheckTextCache
        // true; the text is checked and cached the same either way.
        public static void DrawString(SpriteFont font, string text, Vector2 position)
        {
            DrawString(font, text, position, Color.Black);
        }

        public static void DrawString(SpriteFont font, string text, Vector2 position, Color color, bool flag1 = false, bool flag2 = false)
        {
            SpriteBatch.DrawString(font, CheckTextCache(font, text, flag1, flag2), position, color);
        }

        public static void DrawString(SpriteFont font, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale)
        {
            DrawString(font, text, position, color, rotation, origin, scale, SpriteEffects.None, 0f);
        }

        public static void DrawString(SpriteFont font, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth, bool flag1 = false, bool flag2 = false)
        {
            SpriteBatch.DrawString(font, CheckTextCache(font, text, flag1, flag2), position, color, rotation, origin, scale, effects, layerDepth);
        }

        /// <summary>
        /// The text as DrawString shows it: characters the font lacks become '*', as in
        /// Session.ProcessStar (line breaks stay), and no text is "".
        /// </summary>
        public static string CheckTextCache(SpriteFont font, string text, bool flag1, bool flag2)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            lock (CacheLock)
            {
                Dictionary<string, string> texts;
                if (!DicTexts.TryGetValue(font, out texts))
                {
                    texts = new Dictionary<string, string>();
                    DicTexts[font] = texts;
                }
                string result;
                if (!texts.TryGetValue(text, out result))
                {
                    HashSet<char> chars;
                    if (!dicChars.TryGetValue(font, out chars))
                    {
                        chars = new HashSet<char>(font.Characters);
                        dicChars[font] = chars;
                    }
                    char[] chs = text.ToCharArray();
                    for (int i = 0; i < chs.Length; i++)
                    {
                        if (chs[i] != '\n' && chs[i] != '\r' && !chars.Contains(chs[i]))
                        {
                            chs[i] = '*';
                        }
                    }
                    result = new string(chs);
                    texts[text] = result;
                }
                return result;
            }
        }
        #endregion

        #region 清理
        /// <summary>
        /// Unloads the textures of that lifetime and of the shorter ones (Live: all of them).
        /// </summary>
        public static void Clear(CacheType type)
        {
            lock (CacheLock)
            {
                foreach (var key in dicTextures.Where(item => item.Value.Type >= type).Select(item => item.Key).ToList())
                {
                    dicTextures[key].Texture.Dispose();
                    dicTextures.Remove(key);
                }
            }
        }

        public static void Remove(string asset)
        {
            lock (CacheLock)
            {
                CacheItem item;
                if (dicTextures.TryGetValue(asset, out item))
                {
                    item.Texture.Dispose();
                    dicTextures.Remove(asset);
                }
            }
        }

        /// <summary>
        /// Forgets a user file's picture so that the file, downloaded or changed, is read again.
        /// Called from download tasks, so the texture is not disposed under a frame being drawn.
        /// </summary>
        public static void RemoveTempDics(string userFile)
        {
            lock (CacheLock)
            {
                dicTextures.Remove(UserKey + SeasonBase.UserFileName(userFile));
            }
        }
        #endregion
    }
}
