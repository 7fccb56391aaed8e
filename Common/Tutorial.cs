/*
 * Runs a step-by-step tutorial whose steps are rows in the Tutorials table, with one Metas row
 * under TUTORIAL_STATUS deciding whether it runs at all. PopulateTutorial is called first: it
 * loads the unfinished steps, or seeds every step on first run, then opens the tutorial window and
 * shows the first step through UpdateTutorial("start"). After that, other code calls
 * UpdateTutorial with an action name, and the current step advances only when that name matches
 * its ActionText. The steps are held in static fields, so there is one tutorial per process.
 */
using AllaVel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Common
{
    public class Tutorial
    {
        public static void PopulateTutorial()
        {
            // Reset before any early return, so callers never see a stale list when the tutorial
            // is suppressed.
            TutorialTexts = new List<AllaVel.Tutorial>();
            using(TaskFuEntities db = new TaskFuEntities())
            {
              var meta =  db.Metas.FirstOrDefault(o => o.MetaKey == Constants.TUTORIAL_STATUS);
                // A stored "true" means the tutorial was finished or switched off, so no window is
                // created and every later UpdateTutorial call returns at once.
                if(meta != null && meta.MetaValue == Constants.TRUE)
                {
                    isTutorialMode = false;
                    return;
                }
                if(db.Tutorials.Count() <= 0)
                {
                  
                    AddTutorialToDatabase(db);
                }
                else
                {
                    // A null IsCompleted counts as unfinished, so rows that never had the flag set
                    // still show.
                    TutorialTexts = db.Tutorials.Where(o => o.IsCompleted == false || o.IsCompleted == null).ToList();
                }
            }
            // UpdateTutorial writes to this window, so it must exist before the first step is
            // shown.
            tWindow = new TutorialWindow2();
            UpdateTutorial("start");
        }

        private static void AddTutorialToDatabase(TaskFuEntities db)
        {
            // This text marks the final step. When UpdateTutorial reaches it, it closes the
            // tutorial instead of displaying it.
            string lastText = "exit";

            // An empty ActionText means the step waits only for the window's Next button.
            TutorialTexts.Add(new AllaVel.Tutorial()
            {
                Text = "Welcome to Task.Track! This app is specifically designed to make it easy to track what you need to track, when you need to track it.",
                ActionText = String.Empty
            });

            TutorialTexts.Add(new AllaVel.Tutorial()
            {
                Text = "Lets start by entering edit mode. Double click on the main window area to begin.",
                ActionText = "Edit Mode In"
            });

            TutorialTexts.Add(new AllaVel.Tutorial()
            {
                Text = "Good! Add a new project and a task like this:\r\n===MyProject \r\n==My Task Is The Best \r\nDouble click the window when finished",
                ActionText = "Task Added"
            });

            TutorialTexts.Add(new AllaVel.Tutorial()
            {
                Text = "Great! Note that you can add categories if you like such as \r\n====Category \r\nYou have the hang of it now!",
                ActionText = "Reminder Popup"
            });

            TutorialTexts.Add(new AllaVel.Tutorial()
            {
                Text = "This is the reminder window. When you create a task, a reminder is automatically created. You can choose a reminder interval or mark the task as done. For now, select to remind in fifteen minutes.",
                ActionText = "Reminder Click"
            });

            TutorialTexts.Add(new AllaVel.Tutorial()
            {
                Text = "Good Job. Your task now appears in the list. Expand your new project to view your Task. Click on your new task to highlight it.",
                ActionText = "Task Selected"
            });

            TutorialTexts.Add(new AllaVel.Tutorial()
            {
                Text = "Good. Now down at the bottom of the form, in the 'Task Actions' section, click on the Mark Tasks As: 'Complete' button.",
                ActionText = "Task Completed"
            });

            TutorialTexts.Add(new AllaVel.Tutorial()
            {
                Text = "Great! You completed your first task! You can still view completed tasks in the Completed task category.",
                ActionText = String.Empty
            });

            TutorialTexts.Add(new AllaVel.Tutorial()
            {
                Text = "Lets bring up time tracking. Click on the Click for all Apps Gear button at the top right.",
                ActionText = "Gear Click"
            });

            TutorialTexts.Add(new AllaVel.Tutorial()
            {
                Text = "Perfect. Now click the button for time.track",
                ActionText = "Time Track Click"
            });
            TutorialTexts.Add(new AllaVel.Tutorial()
            {
                Text = "Excellent. Here, you can manage all of your time tracking. Click the Popup now button",
                ActionText = "Popup Now Click"
            });

            TutorialTexts.Add(new AllaVel.Tutorial()
            {
                Text = "Select the task and project you created earlier, and press the Submit button",
                ActionText = "Time Tracked"
            });

            TutorialTexts.Add(new AllaVel.Tutorial()
            {
                Text = "Close any open windows. Notice that Task.Track minimizes to your system tooltray. Find it and left click to redisplay now.",
                ActionText = "TaskFu maximized"
            });

            TutorialTexts.Add(new AllaVel.Tutorial()
            {
                Text = "Good Job. You have completed the tutorial and earned the TUTORIAL MASTER achievement!",
                ActionText = "TaskFu maximized"
            });

            TutorialTexts.Add(new AllaVel.Tutorial()
            {
                Text = lastText,
                ActionText = lastText
            });
            // Seeded as "false" so that the tutorial runs and UpdateTutorial can later find this
            // row to set it to "true".
            var meta = new AllaVel.Meta() { MetaKey = Constants.TUTORIAL_STATUS, MetaValue = Constants.FALSE };
            db.Metas.Add(meta);
            foreach (var tutorial in TutorialTexts)
            {
                tutorial.IsCompleted = false;
                db.Tutorials.Add(tutorial);
            }
            // Saving here gives the steps their IDs, which UpdateTutorial uses to mark each one
            // completed.
            db.SaveChanges();
        }


        public static void UpdateTutorial(string text)
        {
            if (!isTutorialMode) return;
            // Ignores actions that do not match the step on screen. For example, while the current
            // step expects "Edit Mode In", a call with "Task Added" does nothing, and a call with
            // "Edit Mode In" advances the tutorial. "start" always passes.
            if (CurrentTutorial != null && CurrentTutorial.ActionText != text && text != "start")
                return;
            using (TaskFuEntities db = new TaskFuEntities())
            {
                if (CurrentTutorial != null)
                {
                    var dbT = db.Tutorials.FirstOrDefault(o => o.ID == CurrentTutorial.ID);
                    dbT.IsCompleted = true;
                    db.SaveChanges();
                    // Removing the finished step makes the head of the list the next step to show.
                    TutorialTexts.Remove(CurrentTutorial);
                }
                // The "exit" row is returned before it is marked completed, so it stays in the
                // list.
                CurrentTutorial = TutorialTexts.First();
                tWindow.txtTutorialText.Text = CurrentTutorial.Text;

                // The window text is set before this check, but the window closes at once, so
                // "exit" is never seen.
                if (CurrentTutorial.Text == "exit")
                {
                    tWindow.Close();
                    isTutorialMode = false;
                    var metaRow = db.Metas.FirstOrDefault(o => o.MetaKey == Constants.TUTORIAL_STATUS);
                    // Persisting "true" makes the next PopulateTutorial skip the tutorial.
                    metaRow.MetaValue = Constants.TRUE;
                    db.SaveChanges();
                    return;
                }
                if (CurrentTutorial.ActionText == String.Empty)
                {
                    // The window's Next button will then call UpdateTutorial(String.Empty), which
                    // matches this step's empty ActionText.
                    tWindow.SetEmptyRequirement();
                }
                // Re-enabled for each step because the window disables the button after every
                // click.
                tWindow.btnNext.IsEnabled = true;
                tWindow.Show();
                tWindow.BringIntoView();
                tWindow.Focus();
                // Keeps the instructions above the app windows the user is told to open.
                tWindow.Topmost = true;
            }
        }

        public static void EndTutorial()
        {
            tWindow.Close();
            // Only this session ends. The meta row and the completion flags are unchanged, so the
            // remaining steps show again at the next PopulateTutorial.
            isTutorialMode = false;
        }

        public static void ShowTutorial(bool doShow)
        {
            using (TaskFuEntities db = new TaskFuEntities())
            {
                var metaRow = db.Metas.FirstOrDefault(o => o.MetaKey == Constants.TUTORIAL_STATUS);
                // Lowercased to match Constants.TRUE and FALSE. The value "true" suppresses the
                // tutorial at the next start, so it is stored when doShow is false.
                metaRow.MetaValue = (!doShow).ToString().ToLower();
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Starts true so that PopulateTutorial decides. It is cleared on suppression, on exit or
        /// on EndTutorial.
        /// </summary>
        public static bool isTutorialMode = true;
        /// <summary>
        /// Null until the first UpdateTutorial call, which lets "start" show a step without
        /// completing one.
        /// </summary>
        private static AllaVel.Tutorial CurrentTutorial = null;
        /// <summary>
        /// Holds the unfinished steps in order. After the first update, its head is the step on
        /// screen.
        /// </summary>
        public static List<AllaVel.Tutorial> TutorialTexts = null;
        public static TutorialWindow2 tWindow  = null;

    }
}
