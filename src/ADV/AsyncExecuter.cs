/*
 * Wraps loading and saving of game settings as two-stage jobs: each Add method queues work with
 * AddAsyncExecution that calls into Settings.settings, and that work then queues the caller's
 * callback with AddExecutionOnMainThread. As a result, each callback runs after the Settings call
 * it waits on has returned. Results such as the save flag or the loaded SaveInfoList are captured
 * in the first stage and handed to the callback in the second.
 */
namespace ADV
{
    public class AsyncExecuter : VELVEREN.System.Threading.AsyncExecuter
    {
        public AsyncExecuter() : base(System.Threading.ThreadPriority.Normal) { }

        public void AddLoadGamePreferences(System.Action finished)
        {
            AddAsyncExecution(() =>
            {
                var settings = Settings.settings;
                settings.LoadGamePreferences();

                // The second stage finishes the load and then calls finished, in that order.
                AddExecutionOnMainThread(() =>
                {
                    settings.FinishLoadGamePreferences();
                    finished();
                });
            });
        }

        public delegate void SaveGamePreferencesFinished(bool succeed);
        public void AddSaveGamePreferences(SaveGamePreferencesFinished finished)
        {
            AddAsyncExecution(() =>
            {
                var settings = Settings.settings;
                var succeed = settings.SaveGamePreferences();
                // This runs whether or not the save succeeded, and only the SaveGamePreferences
                // result reaches the callback.
                settings.SaveAnyInfosIfNeeded();

                // With a null callback the save still runs, but nothing is queued back.
                if (finished != null)
                {
                    AddExecutionOnMainThread(() =>
                    {
                        finished(succeed);
                    });
                }
            });
        }

        public void AddLoadAnyInfos(System.Action finished)
        {
            AddAsyncExecution(() =>
            {
                Settings.settings.LoadAnyInfos();
                AddExecutionOnMainThread(finished);
            });
        }

        public delegate void FinishLoadSaveInfoList(Data.SaveInfoList saveInfoList);
        public void AddLoadSaveInfoList(int fileId, FinishLoadSaveInfoList finished)
        {
            AddAsyncExecution(() =>
            {
                var saveInfoList = Settings.settings.LoadSaveInfoList(fileId);
                if (finished != null)
                {
                    AddExecutionOnMainThread(() =>
                    {
                        finished(saveInfoList);
                    });
                }
            });
        }
    }
}
