/*
 * Shows a small status badge (a background, an up or down mark, an icon for the current effect
 * type and a signed number) and animates that number. With Time set, Update splits Time evenly
 * over the Type entries, moves Now from Start toward End[NowIndex] within each slot and hides the
 * badge after the last slot; without Time, Now is left to the owner and the badge hides after 8
 * seconds. Draw does nothing once hidden.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameData;
using System;

namespace SanguoSeason.GamePanels
{
    public class CharacterEffect
    {
        public bool Increase { get; set; }
        public CharacterEffectType[] Type { get; set; }
        public Skill Skill { get; set; }
        public int Start { get; set; }
        public int[] End { get; set; }
        public int Now { get; set; }
        public float? Time { get; set; }
        public Vector2 Position { get; set; }
        public bool Visible = true;
        public int NowIndex = 0;
        private float ElapsedTime = 0;

        public CharacterEffect()
        {
        }

        public CharacterEffect(CharacterEffectType[] type, bool increase, Skill skill, float? time = null)
        {
            this.Type = type;
            this.Increase = increase;
            this.Skill = skill;
            this.Time = time;
        }

        /// <summary>
        /// 设置效果坐标
        /// </summary>
        /// <param name="pos"></param>
        public void SetPosition(Vector2 pos)
        {
            this.Position = pos;
        }

        public void Update(float elapsedTime)
        {
            if (Visible)
            {
                ElapsedTime += elapsedTime;
                if (Time != null)
                {
                    // Each Type entry gets Time / Type.Length seconds; NowIndex moves on by at
                    // most one per call and the slot clock restarts at zero.
                    if (ElapsedTime >= (float)Time / Type.Length)
                    {
                        NowIndex++;
                        ElapsedTime = 0;
                    }
                    // End must be set before Update when Time is given; the badge hides once
                    // either array runs out.
                    if (NowIndex >= Type.Length || NowIndex >= End.Length)
                    {
                        Visible = false;
                    }
                    else
                    {
                        // ElapsedTime is below one slot here, so the fraction is ElapsedTime ×
                        // Type.Length / Time: with Time 2, two types, ElapsedTime 0.5, Start 10
                        // and End 30, Now becomes 20.
                        Now = Start + System.Convert.ToInt32((End[NowIndex] - Start) *
                                        (((ElapsedTime <= (float)Time / Type.Length ? ElapsedTime * Type.Length : (float)Time) / (float)Time)));
                    }
                }
                else
                {
                    if (ElapsedTime > 8)
                    {
                        Visible = false;
                    }
                }
            }
        }

        public void Draw()
        {
            if (this.Visible)
            {
                CacheManager.Draw("MainGame\\GeneralStatus-BackGround", Position, Color.White);
                CacheManager.Draw("MainGame\\GeneralStatus", Increase ? "Up" : "Down", Position, Color.White);
                // Type[NowIndex] stays in range while Visible only because Update hides the badge
                // first; Type must not be empty.
                CacheManager.Draw("MainGame\\GeneralStatus", Type[NowIndex].ToString(), Position + new Vector2(22, 0), Color.White);
                CacheManager.DrawString(
                    CoreGame.Current.LightAncientE, (Increase ? "+ " : "- ") + Now.ToString(),
                    Position + new Vector2(50, 7), Color.Green, false, false);
            }
        }
    }
}
