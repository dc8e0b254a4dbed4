/*
 * SeasonTask runs an action on a new thread and then invokes OnStartFinish; SeasonTask2 runs its
 * action synchronously on the caller's thread when Start is called.
 */
using System;
using System.Threading;

namespace SanguoSeason
{
    public class SeasonTask
    {
        Thread thread;
        public string[] ParamArray;
        public string[] ParamArrayResult;
        public byte[] ParamArrayResultBytes;
        public AsyncCallback OnStartFinish;

        public SeasonTask(System.Action action)
        {
            thread = new Thread(new ThreadStart(() => {
                action();
                // Season.seasonTask is cleared only when a callback is set, and only after that
                // callback has run.
                if (OnStartFinish != null)
                {
                    OnStartFinish(null);
                    Season.seasonTask = null;
                }
            }));
        }

        public void Start()
        {
            thread.Start();
        }
    }
    public class SeasonTask2
    {
        System.Action act;
        public SeasonTask2(System.Action action)
        {
            act = action;
        }
        public void Start()
        {
            act();
        }
    }
}
