using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SeasonContracts;
using SanguoSeason.GamePanels;
using SanguoSeason.GamePanels.ContentPanels;
using SanguoSeason.GameManager;
using SanguoSeason.Tools;


namespace SanguoSeason.GameScreens
{
    /// <summary>
    /// 用户账户面板。
    /// </summary>
    public class AccountGameScreen : MenuBaseScreen
    {
        public static AccountGameScreen Current
        {
            get
            {
                return CoreGame.Current.ScreenManager.Screens.FirstOrDefault(sc => sc is AccountGameScreen) as AccountGameScreen;
            }
        }

        AccountViewType AccountViewType;

        string avatar = ""; ButtonTexture btAvatar;
        Vector2 posAvatar;

        string message; Vector2 posMes;
        Vector2 pos0, pos1, pos2, pos3;

        ButtonTexture btConfirm; LinkButton lbAction;

        TextBox tbRegUser, tbRegContact, tbRegPass;

        TextBox tbLoginUser, tbLoginPass;
        LinkButton lbLoginResetPass;

        TextBox tbModifyUser, tbModifyContact, tbModifyDesc;
        public event ButtonPressEventHandler AfterLogin;

        TextBox tbChangeUser, tbChangePass1, tbChangePass2;

        TextBox tbResetUser, tbResetContact, tbResetPass;
        public ChoosePhotoPanel choosePhoto;
        public MoneyBannerPanel moneyPanel;

        float tranAlpha;
        string descView = "";
        string descUser = "";

        public AccountGameScreen()
        {
            message = "";

            if (SeasonBase.Product == "CreatorsSeason")
            { seasonTitle = "账户"; }
            else
            {
                seasonTitle = "个人中心"; ViewReview = true; ViewAccount = true;
            }

            ViewSilver = true;
        }

        public override void LoadContent()
        {
            btAvatar = new ButtonTexture("Share\\Button2", "Button2",
                    Vector2.Zero, null) { ViewText = "上传头像", ViewTextPos = new Vector2(15f, 0f),
                    ViewTextColor1 = SeasonColor.ShadowBlack, ViewTextColor2 = Color.White };
            btAvatar.OnButtonPress += (sender, e) =>
            {
                choosePhoto = new ChoosePhotoPanel();
                choosePhoto.OnChooseFinished += (sender0, e0) =>
                {
                    if (choosePhoto.croppedBytes != null)
                    {
                        string oldAvatar = Session.GameUser.Avatar;
                        string newAvatar = "Avatar-" + Session.GameUser.UserIdentity.UserID + CommonTools.NullToString(choosePhoto.extension);
                        SeasonTask task = new SeasonTask(() =>
                        {
                            ProcessChangeAvatar(oldAvatar, newAvatar, choosePhoto.croppedBytes);
                            choosePhoto = null;
                        });
                        SeasonBase.Current.SaveUserFile(newAvatar, choosePhoto.croppedBytes, task);
                    }
                };
            };

            btConfirm = new ButtonTexture("Share\\Button", "Button",
                    Vector2.Zero, null) { ViewText = "确 定", ViewTextPos = new Vector2(28f, 5f),
                    ViewTextColor1 = SeasonColor.ShadowBlack, ViewTextColor2 = Color.White };
            btConfirm.OnButtonPress += (sender0, e0) =>
            {
                if (AccountViewType == AccountViewType.Info)
                {
                    ChangeView(AccountViewType.Modify);
                    OnBackPress += (sender1, e1) =>
                    {
                        ChangeView(AccountViewType.Info);
                        ExitScreen();
                        ClearEvent();
                    };
                }
                else if (AccountViewType == AccountViewType.Register)
                { ProcessRegister(); }
                else if (AccountViewType == AccountViewType.Login)
                { ProcessLogin(); }
                else if (AccountViewType == AccountViewType.Modify)
                { ProcessModify(); }
                else if (AccountViewType == AccountViewType.ChangePass)
                { ProcessChangePass(); }
                else if (AccountViewType == AccountViewType.ResetPass)
                { ProcessResetPass(); }
            };

            lbAction = new LinkButton("注销登陆") { Color = Color.White };
            lbAction.OnButtonPress += (sender, e) =>
            {
                if (AccountViewType == AccountViewType.Info) //退出
                {
                    Session.GameUser.ClearUserInfo();
                    if (SeasonBase.Current.PayMode != PayMode.InApp)
                    {
                        Session.GameUser.Credit = "";
                        Session.GameUser.Products = "";
                    }

                    //初步不传保存
                    SimpleSerializer.SerializeJsonFile(Session.GameUser, "GameUser.jso", true, true);
                    ChangeView(AccountViewType.Login);
                }
                else if (AccountViewType == AccountViewType.Register) //去登陆
                { ChangeView(AccountViewType.Login); }
                else if (AccountViewType == AccountViewType.Login) //去注册
                { ChangeView(AccountViewType.Register); }
                else if (AccountViewType == AccountViewType.Modify) //改密码
                { ChangeView(AccountViewType.ChangePass); }
                else if (AccountViewType == AccountViewType.ChangePass) //取消改密
                { ChangeView(AccountViewType.Modify); }
                else if (AccountViewType == AccountViewType.ResetPass) //取消修改
                { ChangeView(AccountViewType.Login); }
            };

            //Register
            tbRegUser = new TextBox(TextBoxStyle.Big, "") { TextBoxMode = TextBoxMode.Chinese };
            tbRegUser.OnButtonPress += (sender, e) =>
            { EnableTextBox((TextBox)sender); };

            tbRegContact = new TextBox(TextBoxStyle.Big, "") { TextBoxMode = TextBoxMode.Normal };
            tbRegContact.OnButtonPress += (sender, e) =>
            { EnableTextBox((TextBox)sender); };

            tbRegPass = new TextBox(TextBoxStyle.Big, "") { TextBoxMode = TextBoxMode.Password };
            tbRegPass.OnButtonPress += (sender, e) =>
            { EnableTextBox((TextBox)sender); };
            tbRegPass.OnKeyEnterPress += (sender, e) =>
            {
                EnableTextBox(null);
                btConfirm.PressButton(); //调用按钮事件
            };

            //Login
            tbLoginUser = new TextBox(TextBoxStyle.Big, "") { TextBoxMode = TextBoxMode.Chinese };
            tbLoginUser.OnButtonPress += (sender, e) =>
            { EnableTextBox((TextBox)sender); };

            tbLoginPass = new TextBox(TextBoxStyle.Big, "") { TextBoxMode = TextBoxMode.Password };
            tbLoginPass.OnButtonPress += (sender, e) =>
            { EnableTextBox((TextBox)sender); };
            tbLoginPass.OnKeyEnterPress += (sender, e) =>
            {
                EnableTextBox(null);
                btConfirm.PressButton(); //调用按钮事件
            };

            lbLoginResetPass = new LinkButton("忘记密码？") { Color = Color.Blue };
            lbLoginResetPass.OnButtonPress += (sender, e) =>
            { ChangeView(AccountViewType.ResetPass); };

            //Modify
            tbModifyUser = new TextBox(TextBoxStyle.Big, "") { TextBoxMode = TextBoxMode.Chinese };
            tbModifyUser.OnButtonPress += (sender, e) =>
            { EnableTextBox((TextBox)sender); };

            tbModifyContact = new TextBox(TextBoxStyle.Big, "") { TextBoxMode = TextBoxMode.Normal };
            tbModifyContact.OnButtonPress += (sender, e) =>
            { EnableTextBox((TextBox)sender); };

            tbModifyDesc = new TextBox(TextBoxStyle.Wide, "") { TextBoxMode = TextBoxMode.Chinese };
            tbModifyDesc.OnButtonPress += (sender, e) =>
            { EnableTextBox((TextBox)sender); };
            tbModifyDesc.OnKeyEnterPress += (sender, e) =>
            {
                EnableTextBox(null);
                btConfirm.PressButton(); //调用按钮事件
            };

            //ChangePass
            tbChangeUser = new TextBox(TextBoxStyle.Big, "") { TextBoxMode = TextBoxMode.Chinese, Enable = false };
            tbChangeUser.OnButtonPress += (sender, e) =>
            { EnableTextBox((TextBox)sender); };

            tbChangePass1 = new TextBox(TextBoxStyle.Big, "") { TextBoxMode = TextBoxMode.Password };
            tbChangePass1.OnButtonPress += (sender, e) =>
            { EnableTextBox((TextBox)sender); };

            tbChangePass2 = new TextBox(TextBoxStyle.Big, "") { TextBoxMode = TextBoxMode.Password };
            tbChangePass2.OnButtonPress += (sender, e) =>
            { EnableTextBox((TextBox)sender); };
            tbChangePass2.OnKeyEnterPress += (sender, e) =>
            {
                EnableTextBox(null);
                btConfirm.PressButton(); //调用按钮事件
            };

            //ResetPass
            tbResetUser = new TextBox(TextBoxStyle.Big, "") { TextBoxMode = TextBoxMode.Chinese };
            tbResetUser.OnButtonPress += (sender, e) =>
            { EnableTextBox((TextBox)sender); };

            tbResetContact = new TextBox(TextBoxStyle.Big, "") { TextBoxMode = TextBoxMode.Normal };
            tbResetContact.OnButtonPress += (sender, e) =>
            { EnableTextBox((TextBox)sender); };

            tbResetPass = new TextBox(TextBoxStyle.Big, "") { TextBoxMode = TextBoxMode.Password };
            tbResetPass.OnButtonPress += (sender, e) =>
            { EnableTextBox((TextBox)sender); };
            tbResetPass.OnKeyEnterPress += (sender, e) =>
            {
                EnableTextBox(null);
                btConfirm.PressButton(); //调用按钮事件
            };

            if ((Session.GameUser == null) ||
                    (!Session.GameUser.HasUserInfo(true))) //尚未登陆
            { ChangeView(AccountViewType.Login); }
            else
            { ChangeView(AccountViewType.Info); }

            base.LoadContent();
        }

        public void ChangeView(AccountViewType viewType)
        {
            AccountViewType = viewType;
            btAvatar.Visible = false;

            this.avatar = "Custom";
            btConfirm.ViewText = "确 定"; btConfirm.Enable = true;
            ClearTextBox();

            if (AccountViewType == AccountViewType.Info) //账户信息
            {
                lbAction.Text = "注销登陆";
                btConfirm.ViewText = "编 辑"; btAvatar.Visible = true;
            }
            else if (AccountViewType == AccountViewType.Register) //注册账户
            { lbAction.Text = "转至登陆"; }
            else if (AccountViewType == AccountViewType.Login) //登陆账户
            { lbAction.Text = "注册新玩家"; }
            else if (AccountViewType == AccountViewType.Modify) //修改账户
            {
                lbAction.Text = "修改密码"; btAvatar.Visible = true;
                tbModifyUser.Text = CommonTools.NullToString(Session.GameUser.UserIdentity.UserName);
                tbModifyContact.Text = CommonTools.NullToString(Session.GameUser.UserIdentity.Contact);
                tbModifyDesc.Text = CommonTools.NullToString(Session.GameUser.Description);
            }
            else if (AccountViewType == AccountViewType.ChangePass) //修改密码
            {
                tbChangeUser.Text = CommonTools.NullToString(Session.GameUser.UserIdentity.UserName);
                lbAction.Text = "取消修改"; btAvatar.Visible = true;
            }
            else if (AccountViewType == AccountViewType.ResetPass) //重置密码
            {
                lbAction.Text = "转至登陆";
                message = "若重置失败，请联系客服，微信公号example-support";
            }
        }

        public override void SetPosition()
        {
            btAvatar.Position = posAvatar + new Vector2(8f, 205f);
            posAvatar = new Vector2(53f, 130f);
            posMes = new Vector2(0f, -40f);

            if (Session.Resolution == "800*480")
            {
                posAvatar = new Vector2(53f, 105f);

                btConfirm.Position = new Vector2(250f, 435f);
            }
            else if (Session.Resolution == "960*640")
            {
                Vector2 posSup = new Vector2(0f, 53f);

                btConfirm.Position = new Vector2(250f, 435f) + posSup;
            }
            else if (Session.Resolution == "1136*640")
            {
                Vector2 posSup = new Vector2(0f, 53f);

                btConfirm.Position = new Vector2(250f, 435f) + posSup;
            }
            else if (Session.Resolution == "1024*768")
            {
                posMes = new Vector2(0f, -60f);
                posAvatar = posAvatar + new Vector2(0f, 70f);

                btConfirm.Position = new Vector2(250f, 715f);
            }

            lbAction.Position = btConfirm.Position + new Vector2(185f, 5f);

            Vector2 textBoxDesp = new Vector2(110f, -5f);

            pos0 = posAvatar + new Vector2(200f, 65f);
            pos1 = pos0 + new Vector2(0f, 0f);
            pos2 = pos1 + new Vector2(0f, 65f);
            pos3 = pos1 + new Vector2(0f, 130f);

            btAvatar.Position = posAvatar + new Vector2(10f, 210f);

            tbRegUser.Position = pos1 + textBoxDesp;
            tbRegContact.Position = pos2 + textBoxDesp;
            tbRegPass.Position = pos3 + textBoxDesp;

            tbLoginUser.Position = pos1 + textBoxDesp;
            tbLoginPass.Position = pos2 + textBoxDesp;
            lbLoginResetPass.Position = pos2 + new Vector2(385f, 0f);

            tbModifyUser.Position = pos1 + textBoxDesp;
            tbModifyContact.Position = pos1 + new Vector2(0f, 60f) + textBoxDesp;
            tbModifyDesc.Position = pos1 + new Vector2(0f, 120f) + textBoxDesp;

            tbChangeUser.Position = pos1 + textBoxDesp;
            tbChangePass1.Position = pos2 + textBoxDesp;
            tbChangePass2.Position = pos3 + textBoxDesp;

            tbResetUser.Position = pos1 + textBoxDesp;
            tbResetContact.Position = pos2 + textBoxDesp;
            tbResetPass.Position = pos3 + textBoxDesp;

            base.SetPosition();
        }

        #region 执行账户操作
        public void ProcessRegister()
        {
            message = "";
            EnableTextBox(null);
            if (string.IsNullOrEmpty(tbRegUser.Text.Trim()))
            {
                message = "英雄，请报上尊姓大名！";
                tbRegUser.Selected = true;
                return;
            }
            if (string.IsNullOrEmpty(tbRegContact.Text.Trim()))
            {
                message = "英雄，请留下联系方式！";
                return;
            }
            if (string.IsNullOrEmpty(tbRegPass.Text.Trim()))
            {
                message = "英雄，请写上密码！";
                return;
            }
            message = "信息调取中，请稍候……";

            btConfirm.Enable = false;
            //检查账户（用户名、联系方式）是否注册
            SeasonTask task = new SeasonTask(() =>
            {
                string userName = tbRegUser.Text.Trim();
                string contact = tbRegContact.Text.Trim();
                string password = tbRegPass.Text.Trim();

                try
                {
                    string status = "";
                    string warn = "";

                    UserIdentity user = SeasonTools.GetUserIdentity();
                    user.UserName = userName;
                    user.Contact = contact;

                    GameUser gameUser = new GameUser()
                    {
                        Action = GameUserAction.Register.ToString(),
                        UserIdentity = user,
                        PassWord = password
                    };

                    //执行注册
                    GameUser gameUserResult = SeasonTools.GameUserAction(gameUser, ref status, ref warn);
                    if (gameUserResult == null) //尚未注册
                    {
                        if (status == SeasonTools.RegStatus.UserNameExist.ToString())
                        {
                            message = "该名称已存在，请换一个！";
                        }
                        else if (status == SeasonTools.RegStatus.EmailExist.ToString())
                        {
                            message = "联系方式已存在，请更换或取回密码！";
                        }
                        else if (status != SeasonTools.RegStatus.Success.ToString())
                        {
                            message = "注册失败，请稍后重试！";
                        }
                        else
                        {
                            message = "注册失败，未知错误。";
                            if (!string.IsNullOrEmpty(warn))
                            { message = "哎哟，服务调用失败！"; }
                        }
                    }
                    else //检查通过，开始执行注册
                    {
                        GameUserManager.SaveGameUser(gameUserResult);

                        message = "恭喜，注册成功！";
                        ChangeView(AccountViewType.Info);
                    }
                }
                catch (Exception ex)
                {
                    WebTools.TakeWarnMsg("用户注册调用失败:" + userName, "ProcessRegister:", ex);
                }

                btConfirm.Enable = true;
            });
            task.Start();
        }

        public void ProcessLogin()
        {
            message = "";
            EnableTextBox(null);
            if (string.IsNullOrEmpty(tbLoginUser.Text.Trim()))
            {
                message = "英雄，请输用户名！";
                tbLoginUser.Selected = true;
                return;
            }
            if (string.IsNullOrEmpty(tbLoginPass.Text.Trim()))
            {
                message = "英雄，别忘记密码！";
                tbLoginPass.Selected = true;
                return;
            }
            message = "信息调取中，请稍候……";

            btConfirm.Enable = false;
            //检查账户是否存在并密码是否正确
            SeasonTask task = new SeasonTask(() =>
            {
                string userName = tbLoginUser.Text.Trim();
                string password = tbLoginPass.Text.Trim();

                try
                {
                    string status = "";
                    string warn = "";

                    UserIdentity user = SeasonTools.GetUserIdentity();
                    user.UserName = userName;

                    GameUser gameUser = new GameUser()
                    {
                        Action = GameUserAction.Login.ToString(),
                        UserIdentity = user,
                        PassWord = password
                    };
                    //执行验证
                    GameUser gameUserResult = null;
#if DEBUG
                    if (userName.ToLower() == "gamer" && password == "123")
                    {//默认测试玩家
                        UserIdentity userIden = SeasonTools.GetUserIdentity();
                        userIden.UserID = 11527;
                        userIden.UserName = userName;
                        userIden.Contact = "gamer@tester";

                        gameUserResult = new GameUser()
                        {
                            UserIdentity = userIden,
                            PassWord = "<TEST_ACCOUNT_PASSWORD>",
                            Description = "测试账号。"
                        };
                        Season.Sleep(3600);
                    }
                    else
#endif
                    {                        
                        gameUserResult = SeasonTools.GameUserAction(gameUser, ref status, ref warn);
                    }

                    if (gameUserResult == null) //尚未登陆
                    {
                        if ((status == SeasonTools.LoginStatus.AccountNotExist.ToString()) ||
                                (status == SeasonTools.LoginStatus.PassWordError.ToString()))
                        {
                            message = "登陆失败，请检查用户名与密码！";
                            tbLoginPass.ViewText = tbLoginPass.Text = "";
                        }
                        else if (status == SeasonTools.LoginStatus.AccountNotActive.ToString())
                        {
                            message = "登陆失败，账户禁用，请联系客服！";
                        }
                        else if (status == SeasonTools.LoginStatus.LoginFailured.ToString())
                        {
                            message = "登陆失败，请检查。";
                        }
                        else
                        {
                            message = "登陆失败，未知错误。";
                            if (!string.IsNullOrEmpty(warn))
                            { message = "哎哟，服务调用失败！"; }
                        }
                    }
                    else //检查通过，开始执行登陆
                    {
                        GameUserManager.SaveGameUser(gameUserResult);

                        //更新用户头像
                        if (!string.IsNullOrEmpty(Session.GameUser.Avatar))
                        {
                            string webFile = "", localFile = "";
                            if (Session.GameUser.Avatar.Contains("Avatar"))
                            {
                                webFile = "/Docs/Images/Avatar/" + Session.GameUser.Avatar;
                            }
                            else { webFile = Session.GameUser.Avatar; }
                            localFile = webFile.Substring(webFile.Contains('/') ?
                                            (webFile.LastIndexOf('/') + 1) : 0);

                            SeasonTask taskDownload = new SeasonTask(() =>
                            {
                                SeasonTask taskHandle = new SeasonTask(() =>
                                {   //清除缓存头像                            
                                    CacheManager.RemoveTempDics(Session.GameUser.Avatar);
                                });
                                WebTools.DownloadFile(webFile, localFile, taskHandle);
                            }); taskDownload.Start();
                        }

                        message = "恭喜，登陆成功！";
                        ChangeView(AccountViewType.Info);

                        if (AfterLogin != null) //被调用
                        { AfterLogin(null, null); }
                    }
                }
                catch (Exception ex)
                {
                    WebTools.TakeWarnMsg("用户登陆调用失败:" + userName + message,
                            "ProcessLogin:", ex);
                }

                btConfirm.Enable = true;
            });
            task.Start();
        }

        public void ProcessModify()
        {
            message = "";
            EnableTextBox(null);
            if (string.IsNullOrEmpty(tbModifyUser.Text.Trim()))
            {
                message = "英雄，请输用户名！";
                tbModifyUser.Selected = true;
                return;
            }
            if (string.IsNullOrEmpty(tbModifyContact.Text.Trim()))
            {
                message = "英雄，请输入联系方式！";
                tbModifyContact.Selected = true;
                return;
            }
            message = "信息调取中，请稍候……";

            btConfirm.Enable = false;
            SeasonTask task = new SeasonTask(() =>
            {
                string userName = tbModifyUser.Text.Trim();
                string contact = tbModifyContact.Text.Trim();
                string description = tbModifyDesc.Text.Trim();

                //检查是否更改
                if ((userName != Session.GameUser.UserIdentity.UserName) ||
                        (contact != Session.GameUser.UserIdentity.Contact) ||
                        (description != Session.GameUser.Description))
                {
                    try
                    {
                        string status = "";
                        string warn = "";

                        UserIdentity user = SeasonTools.GetUserIdentity();
                        user.UserName = userName;
                        user.Contact = contact;

                        GameUser gameUser = new GameUser()
                        {
                            UserIdentity = user,
                            Action = GameUserAction.Modify.ToString(),
                            PassWord = Session.GameUser.PassWord, Description = description
                        };

                        //执行更新
                        GameUser gameUserResult = SeasonTools.GameUserAction(gameUser, ref status, ref warn);
                        if (gameUserResult == null)
                        {
                            if (!string.IsNullOrEmpty(status))
                            { message = "更新失败：" + WordTools.TransStatusWords(status); }
                            else { message = "哎哟，服务调用失败！"; }
                        }
                        else //更新通过，开始执行更新
                        {
                            GameUserManager.SaveGameUser(gameUserResult);

                            message = "恭喜，更新成功！";
                            ChangeView(AccountViewType.Info);
                        }
                    }
                    catch (Exception ex)
                    {
                        WebTools.TakeWarnMsg("用户更新调用失败:" + userName,
                                "ProcessModify:", ex);
                    }
                }
                else
                {
                    message = "";
                    ChangeView(AccountViewType.Info);
                }

                btConfirm.Enable = true;
            });
            task.Start();
        }

        public void ProcessChangePass()
        {
            message = "";
            EnableTextBox(null);
            if (string.IsNullOrEmpty(tbChangeUser.Text.Trim()))
            {
                message = "英雄，请输用户名！";
                tbChangeUser.Selected = true;
                return;
            }
            if (string.IsNullOrEmpty(tbChangePass1.Text.Trim()))
            {
                message = "英雄，请输入现密码！";
                tbChangePass1.Selected = true;
                return;
            }
            if (string.IsNullOrEmpty(tbChangePass2.Text.Trim()))
            {
                message = "英雄，请输入新密码！";
                tbChangePass2.Selected = true;
                return;
            }
            message = "信息调取中，请稍候……";

            btConfirm.Enable = false;
            //检查账户是否存在并密码是否正确
            SeasonTask task = new SeasonTask(() =>
            {
                string userName = tbChangeUser.Text.Trim();
                string oldPassword = tbChangePass1.Text.Trim();
                string newPassword = tbChangePass2.Text.Trim();

                try
                {
                    string status = "";
                    string warn = "";

                    UserIdentity user = SeasonTools.GetUserIdentity();
                    user.UserName = userName;

                    GameUser gameUser = new GameUser()
                    {
                        UserIdentity = user,
                        Action = GameUserAction.ChangePass.ToString(),
                        PassWord = oldPassword,
                        PassWordNew = newPassword
                    };

                    //执行更新
                    GameUser gameUserResult = SeasonTools.GameUserAction(gameUser, ref status, ref warn);
                    if (gameUserResult == null)
                    {
                        if (!string.IsNullOrEmpty(status))
                        { message = "修改失败：" + WordTools.TransStatusWords(status); }
                        else { message = "哎哟，服务调用失败！"; }
                    }
                    else //更新通过，开始执行更新
                    {
                        GameUserManager.SaveGameUser(gameUserResult);

                        message = "恭喜，修改成功！";
                        ChangeView(AccountViewType.Modify);
                    }
                }
                catch (Exception ex)
                {
                    WebTools.TakeWarnMsg("用户更新调用失败:" + userName,
                            "ProcessChangePass:", ex);
                }

                btConfirm.Enable = true;
            });
            task.Start();
        }

        public void ProcessResetPass()
        {
            message = "";
            EnableTextBox(null);
            if (string.IsNullOrEmpty(tbResetUser.Text.Trim()))
            {
                message = "英雄，请输入用户名！";
                tbResetUser.Selected = true;
                return;
            }
            if (string.IsNullOrEmpty(tbResetContact.Text.Trim()))
            {
                message = "英雄，请输入联系方式！";
                tbResetContact.Selected = true;
                return;
            }
            if (string.IsNullOrEmpty(tbResetPass.Text.Trim()))
            {
                message = "英雄，请输入新的密码！";
                tbResetPass.Selected = true;
                return;
            }
            message = "信息调取中，请稍候……";

            btConfirm.Enable = false;
            SeasonTask task = new SeasonTask(() =>
            {
                string userName = tbResetUser.Text.Trim();
                string contact = tbResetContact.Text.Trim();
                string password = tbResetPass.Text.Trim();

                try
                {
                    string status = "";
                    string warn = "";

                    UserIdentity user = SeasonTools.GetUserIdentity();
                    user.UserName = userName;
                    user.Contact = contact;

                    GameUser gameUser = new GameUser()
                    {
                        UserIdentity = user,
                        Action = GameUserAction.ResetPass.ToString(),
                        PassWordNew = password
                    };

                    //执行更新
                    GameUser gameUserResult = SeasonTools.GameUserAction(gameUser, ref status, ref warn);
                    if (gameUserResult == null)
                    {
                        if (!string.IsNullOrEmpty(status))
                        { message = "重置失败：" + WordTools.TransStatusWords(status); }
                        else { message = "哎哟，服务调用失败！"; }
                    }
                    else
                    //检查通过，开始执行重置
                    {
                        GameUserManager.SaveGameUser(gameUserResult);

                        message = "恭喜，重置成功！";
                        ChangeView(AccountViewType.Info);
                    }
                }
                catch (Exception ex)
                {
                    WebTools.TakeWarnMsg("用户更新调用失败:" + userName,
                            "ProcessResetPass:", ex);
                }

                btConfirm.Enable = true;
            });
            task.Start();
        }

        public void ProcessChangeAvatar(string oldAvatar, string newAvatar, byte[] bytes)
        {
            message = "";
            EnableTextBox(null);
            if ((Session.GameUser == null) || (!Session.GameUser.HasUserInfo(true)) ||
                    string.IsNullOrEmpty(newAvatar))
            {
                message = "英雄，尚未登陆或新头像为空！";
                return;
            }
            if (!SeasonBase.Current.UserFileExist(new string[] { newAvatar })[0])
            { //不存在需先保存
                message = "英雄，新头像地址不存在！";
                return;
            }
            message = "信息调取中，请稍候……";

            btConfirm.Enable = false;
            SeasonTask task = new SeasonTask(() =>
            {
                try
                {
                    Session.GameUser.Avatar = newAvatar; //替换存储
                    string status = ""; string warn = "";

                    UserIdentity user = SeasonTools.GetUserIdentity(); 

                    GameUser gameUser = new GameUser()
                    {
                        UserIdentity = user,
                        Action = GameUserAction.ChangeAvatar.ToString(),
                        PassWord = Session.GameUser.PassWord,
                        Avatar = newAvatar,
                        BinaryData = Convert.ToBase64String(bytes)
                    };

                    //执行更新
                    GameUser gameUserResult =
                        SeasonTools.GameUserAction(gameUser, ref status, ref warn);
                    if (gameUserResult == null)
                    {
                        if (!string.IsNullOrEmpty(status))
                        { message = "上传失败：" + WordTools.TransStatusWords(status); }
                        else { message = "哎哟，服务调用失败！"; }

                        //还原替换
                        Session.GameUser.Avatar = oldAvatar;
                        SimpleSerializer.SerializeJsonFile(Session.GameUser, "GameUser.jso", true, true);
                    }
                    else //更新通过，最终保存
                    {
                        GameUserManager.SaveGameUser(gameUserResult);

                        message = "恭喜，上传成功！";
                        CacheManager.RemoveTempDics(Session.GameUser.Avatar); //清除上一个

                        ChangeView(AccountViewType.Info);
                    }
                }
                catch (Exception ex)
                {
                    WebTools.TakeWarnMsg("用户上传调用失败:" + avatar,
                            "ProcessChangeAvatar:", ex);
                }

                btConfirm.Enable = true;
            });
            task.Start();
        }

        void DisplayChoosePic()
        {

        }
        #endregion

        public override void Update(float gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (UpdatePre(gameTime))
            { return; }

            if (PopUpPanel != null)
            {
                PopUpPanel.Update(Vector2.Zero, gameTime);
                return;
            }
            if (choosePhoto != null)
            {
                choosePhoto.Update(Vector2.Zero, gameTime);
                return;
            }
            if (moneyPanel != null)
            {
                moneyPanel.Update(Vector2.Zero, gameTime);
                return;
            }

            if (EntryTime > 0.5f)
            {
                if (AccountViewType != AccountViewType.Info)
                {
                    if (AccountViewType == AccountViewType.Register) //会员注册
                    {
                        tbRegUser.HandleInput(gameTime);
                        tbRegUser.Update(gameTime);

                        tbRegContact.HandleInput(gameTime);
                        tbRegContact.Update(gameTime);

                        tbRegPass.HandleInput(gameTime);
                        tbRegPass.Update(gameTime);
                    }
                    else if (AccountViewType == AccountViewType.Login) //登陆账户
                    {
                        tbLoginUser.HandleInput(gameTime);
                        tbLoginUser.Update(gameTime);

                        tbLoginPass.HandleInput(gameTime);
                        tbLoginPass.Update(gameTime);

                        lbLoginResetPass.Update(null, true);
                    }
                    else if (AccountViewType == AccountViewType.Modify) //修改账户
                    {
                        tbModifyUser.HandleInput(gameTime);
                        tbModifyUser.Update(gameTime);

                        tbModifyContact.HandleInput(gameTime);
                        tbModifyContact.Update(gameTime);

                        tbModifyDesc.HandleInput(gameTime);
                        tbModifyDesc.Update(gameTime);

                        if (tbModifyDesc.Visible)
                        {
                            tranAlpha = EntryTime - (int)EntryTime;
                            if (descUser != tbModifyDesc.ViewText)
                            { 
                                descUser = tbModifyDesc.ViewText;
                            }                          
                        }                        
                        if (!string.IsNullOrEmpty(descUser))
                        { descView = descUser; }
                        else if (tbModifyDesc.Selected)
                        { descView = ""; }
                        else { descView = "点击此处以输入信息.."; }
                    }
                    else if (AccountViewType == AccountViewType.ChangePass) //修改密码
                    {
                        tbChangeUser.HandleInput(gameTime);
                        tbChangeUser.Update(gameTime);

                        tbChangePass1.HandleInput(gameTime);
                        tbChangePass1.Update(gameTime);

                        tbChangePass2.HandleInput(gameTime);
                        tbChangePass2.Update(gameTime);
                    }
                    else if (AccountViewType == AccountViewType.ResetPass) //重置密码
                    {
                        tbResetUser.HandleInput(gameTime);
                        tbResetUser.Update(gameTime);

                        tbResetContact.HandleInput(gameTime);
                        tbResetContact.Update(gameTime);

                        tbResetPass.HandleInput(gameTime);
                        tbResetPass.Update(gameTime);
                    }
                }

                btAvatar.Update();
                btConfirm.Update();
                lbAction.Update(null, true);
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public void EnableTextBox(TextBox textBox)
        {
            tbRegUser.Selected = tbRegContact.Selected = tbRegPass.Selected = false;
            tbLoginUser.Selected = tbLoginPass.Selected = false;
            tbModifyUser.Selected = tbModifyContact.Selected = tbModifyDesc.Selected = false;
            tbChangeUser.Selected = tbChangePass1.Selected = tbChangePass2.Selected = false;
            tbResetUser.Selected = tbResetContact.Selected = tbResetPass.Selected = false;
        }

        public void ClearTextBox()
        {
            tbRegUser.Text = tbRegContact.Text = tbRegPass.Text = "";
            tbLoginUser.Text = tbLoginPass.Text = "";
            tbModifyUser.Text = tbModifyContact.Text = tbModifyDesc.Text = "";
            tbChangeUser.Text = tbChangePass1.Text = tbChangePass2.Text = "";
            tbResetUser.Text = tbResetContact.Text = tbResetPass.Text = "";
        }

        public override void Draw()
        {
            base.Draw();

            CacheManager.Draw("Share\\AvatarBoard",
                        posAvatar, null, Color.White, SpriteEffects.None, 1f); //头像边框
            if ((Session.GameUser != null) && (!string.IsNullOrEmpty(Session.GameUser.Avatar)))
            {
                string avatarLocal = GameUserManager.AvatarLocal(Session.GameUser);
                if (SeasonBase.Current.UserFileExist(new string[] { avatarLocal })[0]) //头像已下载
                {
                    Vector2 avatarScale = new Vector2(1f, 1f);
                    if (!avatarLocal.Contains("Avatar"))
                    { avatarScale = new Vector2(0.76f, 0.91f); }

                    CacheManager.DrawAvatar(avatarLocal,
                        posAvatar + new Vector2(2f, 2f), Color.White, avatarScale,
                        null, true);
                }
            }
            else //默认账户
            {
                CacheManager.DrawGeneralAvatar(avatar,
                        posAvatar + new Vector2(-1f, -1f), 1f, 2f);
            }

            if (AccountViewType == AccountViewType.Info)
            {
                //玩家资料
                if (Session.GameUser != null)
                {
                    CacheManager.DrawString(LightAncient, "玩家资料", posAvatar + new Vector2(200f, 0f),
                        Color.Black, false, false);

                    CacheManager.DrawString(LightAncient, "名  称：", pos1,
                        SeasonColor.DarkRed, false, false);
                    CacheManager.DrawString(LightAncient, CommonTools.NullToString(
                        Session.GameUser.UserIdentity.UserName), pos1 + new Vector2(110f, 0f),
                        Color.Black, false, false);

                    CacheManager.DrawString(LightAncient, "联  系：", pos1 + new Vector2(0f, 60f),
                        SeasonColor.DarkRed, false, false);
                    CacheManager.DrawString(LightAncient, CommonTools.NullToString(
                        Session.GameUser.UserIdentity.Contact), pos1 + new Vector2(110f, 60f),
                        Color.Black, false, false);

                    CacheManager.DrawString(LightAncient, "简  介：", pos1 + new Vector2(0f, 120f),
                        SeasonColor.DarkRed, false, false);
                    int lineSize = 0, lineCount = 0;
                    CacheManager.DrawString(LightAncient, WordTools.SplitLineString(CommonTools.NullToString(
                        Session.GameUser.Description).Replace(" ", ""), 15, 3,
                        ref lineSize, ref lineCount, 2, 28, 14), pos1 + new Vector2(110f, 120f),
                         Color.Black, false, false);
                }               
            }
            else if (AccountViewType == AccountViewType.Register) //会员注册
            {
                CacheManager.DrawString(LightAncient, "玩家注册", posAvatar + new Vector2(200f, 0f),
                    Color.Black, false, false);

                CacheManager.DrawString(LightAncient, "名  称：", pos1,
                        SeasonColor.DarkRed, false, false);
                CacheManager.DrawString(LightAncient, "手  机：", pos2,
                        SeasonColor.DarkRed, false, false);
                CacheManager.DrawString(LightAncient, "(或邮箱)", pos2 + new Vector2(0f, 35f),
                        SeasonColor.DarkRed, false, false);
                CacheManager.DrawString(LightAncient, "密  码：", pos3,
                        SeasonColor.DarkRed, false, false);

                tbRegUser.Draw();
                tbRegContact.Draw();
                tbRegPass.Draw();

                CacheManager.DrawString(LightAncient, "重置密码用",
                        pos2 + new Vector2(385f, 0f), Color.Black, false, false);
            }
            else if (AccountViewType == AccountViewType.Login) //登陆账户
            {
                CacheManager.DrawString(LightAncient, "玩家登陆", posAvatar + new Vector2(200f, 0f),
                    Color.Black, false, false);

                CacheManager.DrawString(LightAncient, "账  户：", pos1,
                        SeasonColor.DarkRed, false, false);

                CacheManager.DrawString(LightAncient, "密  码：", pos2,
                        SeasonColor.DarkRed, false, false);

                tbLoginUser.Draw();
                tbLoginPass.Draw();

                lbLoginResetPass.Draw();
            }
            else if (AccountViewType == AccountViewType.Modify) //修改账户
            {
                CacheManager.DrawString(LightAncient, "修改资料", posAvatar + new Vector2(200f, 0f),
                    Color.Black, false, false);

                CacheManager.DrawString(LightAncient, "名  称：", pos1,
                        SeasonColor.DarkRed, false, false);

                CacheManager.DrawString(LightAncient, "联  系：", pos1 + new Vector2(0f, 60f),
                        SeasonColor.DarkRed, false, false);

                CacheManager.DrawString(LightAncient, "简  介：", pos1 + new Vector2(0f, 120f),
                        SeasonColor.DarkRed, false, false);

                tbModifyUser.Draw();
                tbModifyContact.Draw();
                tbModifyDesc.Draw();
            }
            else if (AccountViewType == AccountViewType.ChangePass) //修改密码
            {
                CacheManager.DrawString(LightAncient, "修改密码", posAvatar + new Vector2(200f, 0f),
                    Color.Black, false, false);

                CacheManager.DrawString(LightAncient, "名  称：", pos1,
                        SeasonColor.DarkRed, false, false);

                CacheManager.DrawString(LightAncient, "现密码：", pos2,
                        SeasonColor.DarkRed, false, false);

                CacheManager.DrawString(LightAncient, "新密码：", pos3,
                        SeasonColor.DarkRed, false, false);

                tbChangeUser.Draw();
                tbChangePass1.Draw();
                tbChangePass2.Draw();
            }
            else if (AccountViewType == AccountViewType.ResetPass) //重置密码
            {
                CacheManager.DrawString(LightAncient, "重置密码", posAvatar + new Vector2(200f, 0f),
                    Color.Black, false, false);

                CacheManager.DrawString(LightAncient, "名  称：", pos1,
                        SeasonColor.DarkRed, false, false);

                CacheManager.DrawString(LightAncient, "手  机：", pos2,
                        SeasonColor.DarkRed, false, false);
                CacheManager.DrawString(LightAncient, "(或邮箱)", pos2 + new Vector2(0f, 35f),
                        SeasonColor.DarkRed, false, false);

                CacheManager.DrawString(LightAncient, "新密码：", pos3,
                        SeasonColor.DarkRed, false, false);

                tbResetUser.Draw();
                tbResetContact.Draw();
                tbResetPass.Draw();
            }

            CacheManager.DrawString(LightAncient, CommonTools.NullToString(message),
                    btConfirm.Position + posMes, Color.Red, 0f, Vector2.Zero, 0.8f,
                    SpriteEffects.None, 0f);

            btAvatar.Draw();
            btConfirm.Draw();
            lbAction.Draw();

            if (choosePhoto != null && choosePhoto.Visible)
            {
                choosePhoto.Draw();
            }
            if (moneyPanel != null)
            {
                moneyPanel.Draw();
            }

            DrawAfter();
        }
    }

    public enum AccountViewType
    {
        Info, //信息
        Register, //注册
        Login, //登陆
        Modify, //修改
        ChangePass, //修改密码
        ResetPass //重置密码
    }
}
