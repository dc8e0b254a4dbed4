/*
 * Lets the user load a picture from the camera or the gallery, frame a selection rectangle on it,
 * rotate or mirror it, and crop it. The camera, gallery, rotate, mirror and crop actions each hand
 * a SeasonTask to a platform call on SeasonBase.Current, and the task's OnStartFinish callback
 * stores the returned bytes and rebuilds the texture. Loading a picture then calls SetPosExts,
 * which derives avatarScale and the on-screen origin posExts and fits recSquare when the current
 * one is not valid. Update and Draw switch on whether avatar is null: without it only the source
 * banners respond, and with it the panel handles the corner dots, rectangle dragging and the edit
 * buttons. Confirm crops the picture at twice picVec and raises OnChooseFinished, and Exit clears
 * the owning screen's reference so that ProcessAvatarBytes finds no panel afterwards.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameManager;
using SanguoSeason.GameScreens;
using SanguoSeason.Tools;
using SeasonContracts;
using System;
using System.Collections.Generic;
using System.IO;
namespace SanguoSeason.GamePanels.ContentPanels
{
    public class ChoosePhotoPanel : ViewPanelBase
    {
        /// <summary>
        /// Status text drawn near the bottom of the panel whenever it is non-empty; every edit
        /// action clears it, and Draw sets the processing text while no picture is loaded and
        /// picStatus contains "Start" or "Loading".
        /// </summary>
        string mes = "";
        /// <summary>
        /// Replaced by the first string in the camera or gallery task's result array, but only when
        /// that array has at least one element.
        /// </summary>
        public string extension = ".jpg";
        public Texture2D avatar;
        private Texture2D croppedAvatar;
        private ButtonTexture btWhiteDot;
        private ButtonTexture btLittleDot1;
        private ButtonTexture btLittleDot2;
        private ButtonTexture btLittleDot3;
        private ButtonTexture btLittleDot4;
        private ButtonTexture btTurnLeft;
        private ButtonTexture btTurnRight;
        private ButtonTexture btTurnLeftRight;
        private ButtonTexture btConfirm;
        /// <summary>
        /// Encoded picture bytes; rotate, mirror and crop all send these and the first two replace
        /// them with the result, so successive edits build on each other.
        /// </summary>
        public byte[] avatarBytes;
        public byte[] croppedBytes;
        private Vector2 posExts;
        private List<ButtonTexture> btBannerList = new List<ButtonTexture>();
        /// <summary>
        /// Target width and height of the crop; it is the minimum selection size on screen, and the
        /// crop output is twice this, 152 by 182.
        /// </summary>
        public Vector2 picVec = new Vector2(76f, 91f);
        /// <summary>
        /// Selection rectangle in screen coordinates, the same space as posExts, so CropAvatar can
        /// map it back to image pixels.
        /// </summary>
        private Rectangle recSquare;
        /// <summary>
        /// Screen pixels per image pixel for the drawn picture; it is set in SetPosExts and
        /// recomputed every Update with the same arguments.
        /// </summary>
        private float avatarScale = 1f;
        private int rotateIndex = 0;
        /// <summary>
        /// Flipped on each MirrorAvatar call; the mirror request itself is sent with only the
        /// current bytes.
        /// </summary>
        bool mirror = false;
        string warn = "低电量或内存时处理图片易卡机，需充电及重启。";
        /// <summary>
        /// Raised with a null sender and null args once the cropped bytes have been decoded into
        /// croppedAvatar.
        /// </summary>
        public event EventHandler<EventArgs> OnChooseFinished;

        public ChoosePhotoPanel()
        {
            this.categoryPic = "MainMenu\\Picture";
            this.categoryTitle = "相片选取之途径";
            this.categoryDesc = "";
            this.btBannerList.Clear();
            // Clearing picStatus makes Draw show the source banners instead of the processing text
            // until a button is pressed.
            Season.picStatus = "";
            ButtonTexture btCamera = new ButtonTexture("MainMenu\\SelectBanner", "SelectBanner")
            {
                ID = "Camera",
                ViewText = "由拍照获取",
                ViewTextPos = new Vector2(30f, 3f)
            };
            // Setting picStatus to a value containing "Start" makes Draw show the processing text;
            // the task body is empty because the platform call does the work and returns results
            // through OnStartFinish.
            btCamera.OnButtonPress += delegate(object sender, ButtonPressEventArgs e)
            {
                Season.picStatus = "ChoosePictureStart";
                SeasonTask task = new SeasonTask(delegate()
                {
                });
                task.OnStartFinish = delegate(IAsyncResult result)
                {
                    if (task.ParamArrayResult != null && task.ParamArrayResult.Length > 0)
                    {
                        this.extension = task.ParamArrayResult[0];
                    }
                    // The texture is decoded from the returned bytes, and the status is then
                    // marked as a success, which contains neither "Start" nor "Loading".
                    this.avatarBytes = task.ParamArrayResultBytes;
                    MemoryStream msAvatarResult = new MemoryStream(this.avatarBytes);
                    this.avatar = Texture2D.FromStream(Season.GraphicsDevice, msAvatarResult);
                    Season.picStatus = "ChoosePictureSuccess";
                    this.mes = "";
                    // SetPosExts reads avatar's width and height, so it has to run after the new
                    // texture has been assigned.
                    this.SetPosExts();
                };
                SeasonBase.Current.TakePhoto(task);
            };
            this.btBannerList.Add(btCamera);
            ButtonTexture btLocalFile = new ButtonTexture("MainMenu\\SelectBanner", "SelectBanner")
            {
                ID = "Gallery",
                ViewText = "从相册选取",
                ViewTextPos = new Vector2(30f, 3f)
            };
            // Follows the same path as the camera button but gets the picture through
            // ChoosePicture.
            btLocalFile.OnButtonPress += delegate(object sender, ButtonPressEventArgs e)
            {
                Season.picStatus = "ChoosePictureStart";
                SeasonTask task = new SeasonTask(delegate()
                {
                });
                task.OnStartFinish = delegate(IAsyncResult result)
                {
                    if (task.ParamArrayResult != null && task.ParamArrayResult.Length > 0)
                    {
                        this.extension = task.ParamArrayResult[0];
                    }
                    this.avatarBytes = task.ParamArrayResultBytes;
                    MemoryStream msAvatarResult = new MemoryStream(this.avatarBytes);
                    this.avatar = Texture2D.FromStream(Season.GraphicsDevice, msAvatarResult);
                    Season.picStatus = "ChoosePictureSuccess";
                    this.mes = "";
                    this.SetPosExts();
                };
                SeasonBase.Current.ChoosePicture(task);
            };
            this.btBannerList.Add(btLocalFile);
            // Update places the four dots on the rectangle's corners: dot 1 top-left, dot 2
            // top-right, dot 3 bottom-left and dot 4 bottom-right.
            this.btLittleDot1 = new ButtonTexture("MainMenu\\LittleDot", "LittleDot", Vector2.Zero)
            {
                ExtDis = 10
            };
            this.btLittleDot2 = new ButtonTexture("MainMenu\\LittleDot", "LittleDot", Vector2.Zero)
            {
                ExtDis = 10
            };
            this.btLittleDot3 = new ButtonTexture("MainMenu\\LittleDot", "LittleDot", Vector2.Zero)
            {
                ExtDis = 10
            };
            this.btLittleDot4 = new ButtonTexture("MainMenu\\LittleDot", "LittleDot", Vector2.Zero)
            {
                ExtDis = 10
            };
            this.btTurnLeft = new ButtonTexture("MainMenu\\TurnLeft", "TurnLeft", Vector2.Zero);
            this.btTurnLeft.Scale = 0.8f;
            this.btTurnLeft.OnButtonPress += delegate(object sender0, ButtonPressEventArgs e0)
            {
                // All four edit buttons are disabled while the rotate request is issued and
                // enabled again as soon as RotateAvatar returns.
                this.btTurnLeft.Enable = this.btTurnRight.Enable =
                    this.btConfirm.Enable = this.btTurnLeftRight.Enable = false;
                this.RotateAvatar(true);
                this.btTurnLeft.Enable = this.btTurnRight.Enable =
                    this.btConfirm.Enable = this.btTurnLeftRight.Enable = true;

            };
            this.btTurnRight = new ButtonTexture("MainMenu\\TurnRight", "TurnRight", Vector2.Zero);
            this.btTurnRight.Scale = 0.8f;
            this.btTurnRight.OnButtonPress += delegate(object sender0, ButtonPressEventArgs e0)
            {
                this.btTurnLeft.Enable = this.btTurnRight.Enable =
                    this.btConfirm.Enable = this.btTurnLeftRight.Enable = false;
                this.RotateAvatar(false);
                this.btTurnLeft.Enable = this.btTurnRight.Enable =
                    this.btConfirm.Enable = this.btTurnLeftRight.Enable = true;
            };
            this.btTurnLeftRight = new ButtonTexture("MainMenu\\TurnLeftRight", "TurnLeftRight", Vector2.Zero);
            this.btTurnLeftRight.Scale = 0.9f;
            this.btTurnLeftRight.OnButtonPress += delegate(object sender0, ButtonPressEventArgs e0)
            {
                this.btTurnLeft.Enable = this.btTurnRight.Enable =
                    this.btConfirm.Enable = this.btTurnLeftRight.Enable = false;
                this.MirrorAvatar();
                this.btTurnLeft.Enable = this.btTurnRight.Enable =
                    this.btConfirm.Enable = this.btTurnLeftRight.Enable = true;
            };
            this.btConfirm = new ButtonTexture("Share\\Button2", "Button2", Vector2.Zero)
            {
                ViewText = "确认选取",
                ViewTextPos = new Vector2(15f, 0f),
                ViewTextColor1 = SeasonColor.ShadowBlack,
                ViewTextColor2 = Color.White
            };
            // Confirm disables the edit buttons and nothing in this handler enables them again.
            this.btConfirm.OnButtonPress += delegate(object sender0, ButtonPressEventArgs e0)
            {
                this.btTurnLeft.Enable = this.btTurnRight.Enable =
                    this.btConfirm.Enable = this.btTurnLeftRight.Enable = false;


                this.CropAvatar();
            };
            this.OnExitPanel += delegate(object sender, EventArgs e)
            {
            };
            // Runs last because SetPositions places every button created above.
            this.SetPositions();
        }
        /// <summary>
        /// Banners are stacked 50 px apart from panel offset (113, 86), so the camera banner sits
        /// at y 86 and the gallery banner at y 136; each call adds another 80 px to every banner's
        /// text offset.
        /// </summary>
        public override void SetPositions()
        {
            base.SetPositions();
            foreach (ButtonTexture btn in this.btBannerList)
            {
                int idx = this.btBannerList.IndexOf(btn);
                btn.Position = this.Position + new Vector2(113f, (float)(86 + idx * 50));
                btn.ViewTextPos += new Vector2(80f, 0f);
            }
            // The edit buttons sit in one row near the bottom of the panel, with mirror on the
            // left, then turn-right, turn-left and confirm.
            this.btTurnLeft.Position = this.Position + new Vector2(260f, 340f);
            this.btTurnRight.Position = this.Position + new Vector2(160f, 340f);
            this.btTurnLeftRight.Position = this.Position + new Vector2(60f, 345f);
            this.btConfirm.Position = this.Position + new Vector2(360f, 355f);
        }
        /// <summary>
        /// True only when the rectangle is at least picVec in size and lies entirely inside the
        /// drawn picture, which spans posExts to posExts plus the texture size times avatarScale.
        /// For example, with posExts.X 9 and a drawn width of 300, X must be at least 9 and X plus
        /// Width at most 309.
        /// </summary>
        private bool CheckRecStatus()
        {
            return this.recSquare.Width >= this.picVec.X && this.recSquare.Height >= this.picVec.Y &&
            Convert.ToInt32(this.posExts.X) <= this.recSquare.X && this.recSquare.X + this.recSquare.Width <= Convert.ToInt32(this.posExts.X) + this.avatar.Width * this.avatarScale &&
            Convert.ToInt32(this.posExts.Y) <= this.recSquare.Y && this.recSquare.Y + this.recSquare.Height <= Convert.ToInt32(this.posExts.Y) + this.avatar.Height * this.avatarScale;
        }
        /// <summary>
        /// A flip does not change the picture's dimensions, so the callback replaces the bytes and
        /// texture without calling SetPosExts, and recSquare stays where it is.
        /// </summary>
        private void MirrorAvatar()
        {
            mes = "";
            this.mirror = !this.mirror;
            try
            {
                SeasonTask task = new SeasonTask(delegate()
                {
                });
                task.OnStartFinish += delegate(IAsyncResult result)
                {
                    this.avatarBytes = task.ParamArrayResultBytes;
                    MemoryStream msAvatarResult = new MemoryStream(this.avatarBytes);
                    this.avatar = Texture2D.FromStream(Season.GraphicsDevice, msAvatarResult);
                };
                SeasonBase.Current.MirrorPicture(this.avatarBytes, task);
            }
            catch (Exception ex)
            {
                Tools.WebTools.TakeWarnMsg("翻转图像失败:" + CommonTools.NullToString(ex.Message), "MirrorAvatar", ex);
            }
        }
        /// <summary>
        /// A true direction sends 1 and a false direction sends 3 to RotatePicture; the callback
        /// calls SetPosExts because a rotated picture can have its width and height swapped.
        /// </summary>
        private void RotateAvatar(bool direction)
        {
            mes = "";
            try
            {
                SeasonTask task = new SeasonTask(delegate()
                {
                });
                task.OnStartFinish += delegate(IAsyncResult result)
                {
                    this.avatarBytes = task.ParamArrayResultBytes;
                    MemoryStream msAvatarResult = new MemoryStream(this.avatarBytes);
                    this.avatar = Texture2D.FromStream(Season.GraphicsDevice, msAvatarResult);
                    this.SetPosExts();
                };
                SeasonBase.Current.RotatePicture(this.avatarBytes, direction ? 1 : 3, task);
            }
            catch (Exception ex)
            {
                Tools.WebTools.TakeWarnMsg("旋转图像失败:" + CommonTools.NullToString(ex.Message), "RotateAvatar", ex);
            }
        }
        /// <summary>
        /// Maps the selection from screen space to image pixels by subtracting the origin and
        /// dividing by the scale. For example, with recSquare.X 109, posExts.X 9 and scale 0.5,
        /// targetX is 200 and a 76 px width becomes 152; a negative offset is clamped to 0.
        /// </summary>
        private void CropAvatar()
        {
            mes = "";
            try
            {
                int targetX = Convert.ToInt32((this.recSquare.X - this.posExts.X) / this.avatarScale);
                int targetY = Convert.ToInt32((this.recSquare.Y - this.posExts.Y) / this.avatarScale);
                int targetWidth = Convert.ToInt32(this.recSquare.Width / this.avatarScale);
                int targetHeight = Convert.ToInt32(this.recSquare.Height / this.avatarScale);
                if (targetX < 0)
                {
                    targetX = 0;
                }
                if (targetY < 0)
                {
                    targetY = 0;
                }
                SeasonTask task = new SeasonTask(delegate()
                {
                });
                task.OnStartFinish += delegate(IAsyncResult result)
                {
                    this.croppedBytes = task.ParamArrayResultBytes;
                    MemoryStream msCroppedResult = new MemoryStream(this.croppedBytes);
                    this.croppedAvatar = Texture2D.FromStream(Season.GraphicsDevice, msCroppedResult);
                    if (this.OnChooseFinished != null)
                    {
                        this.OnChooseFinished(null, null);
                    }
                };
                // Output size is twice picVec (152 by 182) whatever the selection size, so the
                // selected area is resized to that aspect.
                SeasonBase.Current.CropResizePicture(this.avatarBytes, targetX, targetY, targetWidth, targetHeight,
                    Convert.ToInt32(this.picVec.X) * 2, Convert.ToInt32(this.picVec.Y) * 2, false, task);
            }
            catch (Exception ex)
            {
            	 Tools.WebTools.TakeWarnMsg("裁切图像失败:" + CommonTools.NullToString(ex.Message), "CropAvatar", ex);
            }
        }
        /// <summary>
        /// Scales the picture to fit 534 by 264 using SeasonTools.AutoSetScale, then centres it in
        /// a 540 by 270 area whose corner is at panel offset (9, 67).
        /// </summary>
        private void SetPosExts()
        {
            this.avatarScale = SeasonTools.AutoSetScale(this.avatar.Width, this.avatar.Height, 534, 264);
            Vector2 posEx = new Vector2(7f, 67f) + new Vector2(2f, 0f);
            // Integer division halves the spare space, and an offset is added only when it is
            // positive. For example, a drawn width of 400 gives (540 - 400) / 2 = 70, so posExts.X
            // becomes Position.X + 79.
            int x = (540 - Convert.ToInt32((float)avatar.Width * this.avatarScale)) / 2;
            int y = (270 - Convert.ToInt32((float)avatar.Height * this.avatarScale)) / 2;
            if (x > 0)
            {
                posEx += new Vector2(x, 0);
            }
            if (y > 0)
            {
                posEx += new Vector2(0, y);
            }
            this.posExts = this.Position + posEx;
            // A rectangle that still fits the new picture is kept; a zero-sized first rectangle or
            // one left outside a rotated picture fails the check and is rebuilt.
            if (!this.CheckRecStatus())
            {
                this.AutoSetRecSquare();
            }
        }
        /// <summary>
        /// Gets a scale for picVec against the drawn picture size from AutoSetScale and centres a
        /// rectangle of picVec times that scale on the picture.
        /// </summary>
        private void AutoSetRecSquare()
        {
            float scale = SeasonTools.AutoSetScale(Convert.ToInt32(this.picVec.X), Convert.ToInt32(this.picVec.Y),
                Convert.ToInt32(this.avatar.Width * this.avatarScale), Convert.ToInt32(this.avatar.Height * this.avatarScale));
            int width = Convert.ToInt32(Convert.ToInt32(this.picVec.X) * scale);
            int height = Convert.ToInt32(Convert.ToInt32(this.picVec.Y) * scale);
            this.recSquare.X = Convert.ToInt32((this.avatar.Width * this.avatarScale - width) / 2 + this.posExts.X);
            this.recSquare.Y = Convert.ToInt32((this.avatar.Height * this.avatarScale - height) / 2 + this.posExts.Y);
            // The check here still uses the old Width and Height with the new X and Y; the size is
            // replaced by the computed size minus one only when that check fails or a side is
            // zero.
            if (!this.CheckRecStatus() || this.recSquare.Width == 0 || this.recSquare.Height == 0)
            {
                this.recSquare.Width = width - 1;
                this.recSquare.Height = height - 1;
            }
            // Negative positions are clamped to zero after the size has been set.
            if (this.recSquare.X < 0)
            {
                this.recSquare.X = 0;
            }
            if (this.recSquare.Y < 0)
            {
                this.recSquare.Y = 0;
            }
        }
        /// <summary>
        /// Gives raw bytes to the panel of whichever screen is current, checking AccountGameScreen
        /// before GeneralGameScreen, then BattleGameScreen. Like the button paths, it calls
        /// SetPosExts.
        /// </summary>
        public static void ProcessAvatarBytes(byte[] bytes)
        {
            ChoosePhotoPanel dp = null;
            if (AccountGameScreen.Current != null)
            {
                dp = AccountGameScreen.Current.choosePhoto;
            }
            else if (GeneralGameScreen.Current != null)
            {
                dp = GeneralGameScreen.Current.choosePhoto;
            }
            else if (BattleGameScreen.Current != null)
            {
                dp = BattleGameScreen.Current.choosePhoto;
            }
            // When no screen is current, or the current screen holds no panel, the bytes are
            // dropped.
            if (dp == null)
            {
                return;
            }
            dp.avatarBytes = bytes;
            MemoryStream msAvatarResult = new MemoryStream(dp.avatarBytes);
            dp.avatar = Texture2D.FromStream(Season.GraphicsDevice, msAvatarResult);
            Season.picStatus = "ChoosePictureSuccess";
            dp.mes = "";
            dp.SetPosExts();
        }
        /// <summary>
        /// While no picture is loaded, only the source banners take input; after that, each frame
        /// positions the corner dots, updates the edit buttons and applies dragging to recSquare.
        /// </summary>
        public override void Update(Vector2 pos, float elapsed)
        {
            if (this.avatar == null)
            {
                this.btBannerList.ForEach(delegate(ButtonTexture bt)
                {
                    bt.Update();
                });
            }
            else
            {
                this.avatarScale = SeasonTools.AutoSetScale(this.avatar.Width, this.avatar.Height, 534, 264);
                // The offsets of 6 and 7 pixels centre each dot texture on its corner of the
                // rectangle.
                this.btLittleDot1.Position = new Vector2(this.recSquare.X - 6, this.recSquare.Y - 6);
                this.btLittleDot2.Position = new Vector2(this.recSquare.X + this.recSquare.Width - 7, this.recSquare.Y - 6);
                this.btLittleDot3.Position = new Vector2(this.recSquare.X - 6, this.recSquare.Y + this.recSquare.Height - 7);
                this.btLittleDot4.Position = new Vector2(this.recSquare.X + this.recSquare.Width - 7, this.recSquare.Y + this.recSquare.Height - 7);
                this.btLittleDot1.Update();
                this.btLittleDot2.Update();
                this.btLittleDot3.Update();
                this.btLittleDot4.Update();
                this.btTurnLeft.Update();
                this.btTurnRight.Update();
                this.btTurnLeftRight.Update();
                this.btConfirm.Update();
                // While input is down, a dot under the pointer becomes the only selected dot; the
                // selection persists when the pointer leaves it, and releasing clears all four.
                if (InputManager.IsDown)
                {
                    if (this.btLittleDot1.MouseOver)
                    {
                        this.btLittleDot1.Selected = this.btLittleDot2.Selected = this.btLittleDot3.Selected = this.btLittleDot4.Selected = false;
                        this.btLittleDot1.Selected = true;
                    }
                    else if (this.btLittleDot2.MouseOver)
                    {
                        this.btLittleDot1.Selected = this.btLittleDot2.Selected = this.btLittleDot3.Selected = this.btLittleDot4.Selected = false;
                        this.btLittleDot2.Selected = true;
                    }
                    else if (this.btLittleDot3.MouseOver)
                    {
                        this.btLittleDot1.Selected = this.btLittleDot2.Selected = this.btLittleDot3.Selected = this.btLittleDot4.Selected = false;
                        this.btLittleDot3.Selected = true;
                    }
                    else if (this.btLittleDot4.MouseOver)
                    {
                        this.btLittleDot1.Selected = this.btLittleDot2.Selected = this.btLittleDot3.Selected = this.btLittleDot4.Selected = false;
                        this.btLittleDot4.Selected = true;
                    }
                }
                else
                {
                    this.btLittleDot1.Selected = this.btLittleDot2.Selected = this.btLittleDot3.Selected = this.btLittleDot4.Selected = false;
                }
                if (InputManager.IsMoved)
                {
                    // Squared length of this frame's pointer movement; a zero movement leaves the
                    // rectangle untouched.
                    int disSquare = InputManager.PoXMove * InputManager.PoXMove + InputManager.PoYMove * InputManager.PoYMove;
                    if (disSquare > 0)
                    {
                        // Splits the movement length into steps with the picVec aspect using
                        // integer arithmetic: disX = sqrt(d² · 76 · 91 / (91² + 76²)). For a move
                        // of (10, 10), d² is 200, 1383200 / 14057 truncates to 98, so disX is
                        // about 9.9 and width is 10.
                        float disX = (Convert.ToSingle(Math.Sqrt(disSquare * Convert.ToInt32(this.picVec.X) * Convert.ToInt32(this.picVec.Y) / ((Convert.ToInt32(this.picVec.Y) * Convert.ToInt32(this.picVec.Y) + Convert.ToInt32(this.picVec.X) * Convert.ToInt32(this.picVec.X))))));
                        // disY keeps the 91:76 ratio; continuing the example, 9.9 · 91 / 76 is
                        // about 11.85, so height is 12. A move with d² below 3 truncates to 0 and
                        // resizes nothing.
                        float disY = disX * Convert.ToInt32(this.picVec.Y) / Convert.ToInt32(this.picVec.X);
                        int width = Convert.ToInt32(disX);
                        int height = Convert.ToInt32(disY);
                        // Snapshot used to undo the whole step when the final check fails.
                        Rectangle tempRec = this.recSquare;
                        // Each corner grows the rectangle only when dragged outward on both axes
                        // and shrinks it only when dragged inward on both; other directions are
                        // ignored, and the opposite corner stays fixed.
                        if (this.btLittleDot1.Selected)
                        {
                            if (InputManager.PoXMove < 0 && InputManager.PoYMove < 0)
                            {
                                this.recSquare.X -= width;
                                this.recSquare.Y -= height;
                                this.recSquare.Width += width;
                                this.recSquare.Height += height;
                            }
                            else if (InputManager.PoXMove > 0 && InputManager.PoYMove > 0)
                            {
                                this.recSquare.X += width;
                                this.recSquare.Y += height;
                                this.recSquare.Width -= width;
                                this.recSquare.Height -= height;
                            }
                        }
                        else if (this.btLittleDot2.Selected)
                        {
                            if (InputManager.PoXMove > 0 && InputManager.PoYMove < 0)
                            {
                                this.recSquare.Y -= height;
                                this.recSquare.Width += width;
                                this.recSquare.Height += height;
                            }
                            else if (InputManager.PoXMove < 0 && InputManager.PoYMove > 0)
                            {
                                this.recSquare.Y += height;
                                this.recSquare.Width -= width;
                                this.recSquare.Height -= height;
                            }
                        }
                        else if (this.btLittleDot3.Selected)
                        {
                            if (InputManager.PoXMove < 0 && InputManager.PoYMove > 0)
                            {
                                this.recSquare.X -= width;
                                this.recSquare.Width += width;
                                this.recSquare.Height += height;
                            }
                            else if (InputManager.PoXMove > 0 && InputManager.PoYMove < 0)
                            {
                                this.recSquare.X += width;
                                this.recSquare.Width -= width;
                                this.recSquare.Height -= height;
                            }
                        }
                        else if (this.btLittleDot4.Selected)
                        {
                            if (InputManager.PoXMove > 0 && InputManager.PoYMove > 0)
                            {
                                this.recSquare.Width += width;
                                this.recSquare.Height += height;
                            }
                            else if (InputManager.PoXMove < 0 && InputManager.PoYMove < 0)
                            {
                                this.recSquare.Width -= width;
                                this.recSquare.Height -= height;
                            }
                        }
                        else
                        {
                            // With no dot selected, a drag moves the rectangle only when the
                            // pointer lies between the top-left and bottom-right dots. Each axis
                            // is applied and reverted on its own, so the rectangle can still slide
                            // along an edge it has reached.
                            if (btLittleDot1.Position.X <= InputManager.PoX && InputManager.PoX
                                <= btLittleDot4.Position.X && btLittleDot1.Position.Y
                                <= InputManager.PoY && InputManager.PoY <= btLittleDot4.Position.Y)
                            {
                                this.recSquare.X += InputManager.PoXMove;
                                if (!this.CheckRecStatus())
                                {
                                    this.recSquare.X -= InputManager.PoXMove;
                                }
                                this.recSquare.Y += InputManager.PoYMove;
                                if (!this.CheckRecStatus())
                                {
                                    this.recSquare.Y -= InputManager.PoYMove;
                                }
                            }
                        }
                        // Any resize that makes the rectangle smaller than picVec or pushes it
                        // past the picture's edge is undone as a whole.
                        if (!this.CheckRecStatus())
                        {
                            this.recSquare = tempRec;
                        }
                    }
                }
            }
            // The base panel updates after the panel's own input handling.
            base.Update(pos, elapsed);
        }
        /// <summary>
        /// Draws the panel base first. Without a picture, it draws either the processing text or
        /// the numbered banners with icons named "MainMenu\\" plus the banner ID, followed by the
        /// warning line.
        /// </summary>
        public override void Draw()
        {
            base.Draw();
            if (this.avatar == null)
            {
                if (!string.IsNullOrEmpty(Season.picStatus) &&
                    (Season.picStatus.Contains("Start") || Season.picStatus.Contains("Loading")))
                {
                    this.mes = "图像处理中....";
                }
                else
                {
                    // Each banner gets its 1-based list position drawn to its left, and its icon
                    // is drawn 40 px to the right.
                    this.btBannerList.ForEach(delegate(ButtonTexture bt)
                    {
                        CacheManager.DrawString(CoreGame.Current.LightAncient,
                            (this.btBannerList.IndexOf(bt) + 1).ToString(),
                            bt.Position + new Vector2(15, 3), SeasonColor.DarkRed, false, false);
                        bt.Draw();
                        CacheManager.Draw("MainMenu\\" + bt.ID, bt.ID, bt.Position + new Vector2(40, 0), Color.White);
                    });
                }
                if (!string.IsNullOrEmpty(this.warn))
                {
                    CacheManager.DrawString(
                        CoreGame.Current.LightAncient,
                        this.warn, this.Position + new Vector2(30, 280), Color.Black,
                        0, Vector2.Zero, 0.8f, SpriteEffects.None, 0.0f, false, false);
                }
            }
            else
            {
                // The picture is drawn at posExts with avatarScale, which places it where
                // CheckRecStatus and CropAvatar expect it.
                this.sprite.Draw(this.avatar, this.posExts, null, Color.White, 0f, Vector2.Zero, this.avatarScale, SpriteEffects.None, 0f);
                // A 60% white fill marks the selection, and 2 px strips along each side form its
                // border.
                CacheManager.Draw("MainMenu\\WhiteDot",
                    new Rectangle(this.recSquare.X, this.recSquare.Y, this.recSquare.Width, this.recSquare.Height), Color.White * 0.6f);
                CacheManager.Draw("MainMenu\\PicSelectTop", new Rectangle(this.recSquare.X, this.recSquare.Y, this.recSquare.Width, 2), Color.White);
                CacheManager.Draw("MainMenu\\PicSelectLeft", new Rectangle(this.recSquare.X, this.recSquare.Y, 2, this.recSquare.Height), Color.White);
                CacheManager.Draw("MainMenu\\PicSelectRight", new Rectangle(this.recSquare.X + this.recSquare.Width, this.recSquare.Y, 2, this.recSquare.Height), Color.White);
                CacheManager.Draw("MainMenu\\PicSelectBottom", new Rectangle(this.recSquare.X, this.recSquare.Y + this.recSquare.Height, this.recSquare.Width, 2), Color.White);
                if (this.btLittleDot1 != null)
                {
                    this.btLittleDot1.Draw();
                    this.btLittleDot2.Draw();
                    this.btLittleDot3.Draw();
                    this.btLittleDot4.Draw();
                }
                this.btTurnLeft.Draw();
                this.btTurnRight.Draw();
                this.btTurnLeftRight.Draw();
                this.btConfirm.Draw();
                if (this.croppedAvatar != null)
                {
                    // Once a crop has finished, the cropped texture is drawn unscaled at the
                    // screen origin.
                    this.sprite.Draw(this.croppedAvatar, Vector2.Zero, Color.White);
                }
            }
            // mes is drawn in both states, after everything else.
            if (!string.IsNullOrEmpty(this.mes))
            {
                CacheManager.DrawString(CoreGame.Current.LightAncient,
                    this.mes, this.Position + new Vector2(300, 360), SeasonColor.DarkRed, false, false);
            }
        }
        /// <summary>
        /// Clears the screen's reference in the same priority order that ProcessAvatarBytes uses,
        /// so bytes arriving after exit reach no panel.
        /// </summary>
        public override void Exit()
        {
            if (AccountGameScreen.Current != null)
            {
                AccountGameScreen.Current.choosePhoto = null;
            }
            else if (GeneralGameScreen.Current != null)
            {
                GeneralGameScreen.Current.choosePhoto = null;
            }
            else if (BattleGameScreen.Current != null)
            {
                BattleGameScreen.Current.choosePhoto = null;
            }
            base.Exit();
        }
    }
}
