extern alias server;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using SanguoSeason.GameManager;
using SanguoSeason.GamePanels;
using SanguoSeason.GamePanels.ControlPanels;
using SanguoSeason.GameScreens;
using SanguoSeason.Tools;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SanguoSeason.Tests
{
    /// <summary>
    /// One running game for the whole test run: Game1 as Program starts it, a temporary user
    /// folder, and the server stand-in on a free port. The game lives on its own thread (its GL
    /// context belongs to that thread); tests hand work to it with Run.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        public readonly string UserDir;
        public readonly server::SeasonServer.Server Server;
        public Game1 Game;

        public GameFixture()
        {
            UserDir = Path.Combine(Path.GetTempPath(), "sanguo-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(UserDir);
            Environment.SetEnvironmentVariable("SANGUOSEASON_USERDIR", UserDir);

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Server = new server::SeasonServer.Server(Path.Combine(UserDir, "server"));
            Server.Start(port);
            WebTools.WebSite = "http://127.0.0.1:" + port;

            thread = new Thread(() => { foreach (var a in queue.GetConsumingEnumerable()) a(); }) { IsBackground = true };
            thread.Start();
            Run(() => { Game = new Game1(); Game.RunOneFrame(); });
            Until(() => Session.InitReady && SummaryManager.LocalSummary != null, 1200);
        }

        public void Run(Action action)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                queue.Add(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null)
                throw new Exception("on the game thread", error);
        }

        public T Run<T>(Func<T> func)
        {
            T result = default(T);
            Run(() => { result = func(); });
            return result;
        }

        /// <summary>Runs n frames of the game.</summary>
        public void Frames(int n)
        {
            Run(() => { for (int i = 0; i < n; i++) Game.RunOneFrame(); });
            Assert.True(string.IsNullOrEmpty(CoreGame.Current.err), CoreGame.Current.err);
        }

        /// <summary>Runs frames until the condition holds (checked on the game thread).</summary>
        public void Until(Func<bool> condition, int maxFrames = 600)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (Run(condition))
                    return;
                Frames(1);
                Thread.Sleep(5);
            }
            Assert.Fail("condition not reached in " + maxFrames + " frames");
        }

        public GameScreen Top
        {
            get { return Run(() => CoreGame.Current.ScreenManager.Screens.Last()); }
        }

        public T Screen<T>() where T : GameScreen
        {
            return Run(() => CoreGame.Current.ScreenManager.Screens.OfType<T>().LastOrDefault());
        }

        /// <summary>A private or public field of a screen or panel, as the code names it.</summary>
        public static T Field<T>(object owner, string name)
        {
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                    return (T)field.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        /// <summary>Presses a button of a screen or panel (its OnButtonPress), then runs a frame.</summary>
        public void Press(object owner, string button)
        {
            Run(() => Field<ButtonTexture>(owner, button).PressButton());
            Frames(1);
        }

        /// <summary>
        /// A tap at layout coordinates on the top screen: the input of one frame as ScreenManager
        /// passes it on, without the mouse.
        /// </summary>
        public void Tap(int x, int y)
        {
            Run(() =>
            {
                var screens = CoreGame.Current.ScreenManager.Screens;
                var top = screens.Last();
                InputManager.PoX = x;
                InputManager.PoY = y;
                InputManager.IsPressed = true;
                top.HandleInput(CoreGame.Current.ScreenManager, 0.016f);
                top.Update(0.016f, false, false);
                InputManager.IsPressed = false;
            });
            Frames(1);
        }

        /// <summary>
        /// Back to the main menu with its buttons shown, as a test that leaves other screens
        /// open would find it: the screens above the menu are closed the way the game closes them.
        /// </summary>
        internal MainMenuScreen Home()
        {
            Run(() =>
            {
                foreach (var s in CoreGame.Current.ScreenManager.Screens.ToList())
                    if (!(s is MainMenuScreen))
                        s.QuickExitScreen();
            });
            Until(() => CoreGame.Current.ScreenManager.Screens.All(s => s is MainMenuScreen));
            var menu = Screen<MainMenuScreen>();
            if (Run(() => Field<object>(menu, "nowType").ToString()) != "Select")
            {
                Tap(400, 300);
                Until(() => Field<object>(menu, "nowType").ToString() == "Ready" || Field<object>(menu, "nowType").ToString() == "Select");
                if (Run(() => Field<object>(menu, "nowType").ToString()) == "Ready")
                    Tap(400, 300);
                Until(() => Field<object>(menu, "nowType").ToString() == "Select", 900);
            }
            return menu;
        }

        /// <summary>An official battle started from the menus with the given lord, up to the campaign map.</summary>
        public void StartBattle(string battleName, string lord)
        {
            var menu = Home();
            Press(menu, "btNewGame");
            Press(Screen<NewGameScreen>(), "btBattle");
            var battle = Screen<BattleGameScreen>();
            Run(() => battle.OpenOfficialBattle(battleName));
            Until(() => Field<List<ButtonTexture>>(battle, "btAvatarSelectList").Any(b => b.ID == lord));
            Run(() =>
            {
                var bt = Field<List<ButtonTexture>>(battle, "btAvatarSelectList").First(b => b.ID == lord);
                if (!bt.Selected)
                    bt.PressButton();
            });
            Press(battle, "btStart");
            Until(() => CoreGame.Current.ScreenManager.Screens.Contains(MainGameScreen.Current) && ControlPanel.Current != null
                && !CoreGame.Current.ScreenManager.Screens.Any(s => s is LoadingScreen), 1500);
        }

        /// <summary>Taps through the fly-over, the guide and the greeting until the map is quiet.</summary>
        public void Settle()
        {
            for (int k = 0; k < 40; k++)
            {
                if (Run(() => !Session.Singleton.GameDataExpand.IsTutorialMode && Session.Singleton.GameDataExpand.HasTutorial
                    && !Session.CurrentGameAI.HasSeasonEvent && MainGameScreen.Current.SeasonGuidePanel == null
                    && MainGameScreen.Current.PopUpPanel == null && MainGameScreen.Current.EntryTime > 2.1f))
                    return;
                Frames(70);
                Tap(300, 300);
            }
            Assert.Fail("the map stays busy");
        }

        /// <summary>Ends the running game and goes back to the main menu.</summary>
        public void Leave()
        {
            Run(() => ActionManager.ExitGame());
            Until(() => !CoreGame.Current.ScreenManager.Screens.Any(s => s is LoadingScreen), 1500);
            Home();
        }

        public void Dispose()
        {
            Server.Stop();
            queue.CompleteAdding();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
