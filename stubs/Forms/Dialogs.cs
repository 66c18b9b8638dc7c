// Stands in for the alert, action sheet and prompt dialogs of Xamarin.Forms' Android platform:
// Page.DisplayAlert, DisplayActionSheet and DisplayPromptAsync arrive as MessagingCenter messages.
// Each is answered from Answers (filled by the launcher or a test); when it is empty the dialog
// stays open in Pending until Answer is called. A prompt is answered with the text typed in it,
// or with its accept button, which gives its initial text as it stands.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class Dialogs
    {
        public class Dialog
        {
            public string Title { get; internal set; }

            public string Message { get; internal set; }

            public string[] Buttons { get; internal set; }

            /// <summary>A prompt's initial text, which its accept button answers untyped.</summary>
            public string Text { get; internal set; }

            internal Action<string> answer;
        }

        public static readonly Queue<string> Answers = new Queue<string>();

        public static readonly List<Dialog> Pending = new List<Dialog>();

        internal static void Subscribe()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Dialogs), "Xamarin.SendAlert", (page, a) =>
                Show(a.Title, a.Message, new[] { a.Accept, a.Cancel }, text => a.SetResult(a.Accept != null && text == a.Accept)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(Dialogs), "Xamarin.ShowActionSheet", (page, a) =>
                Show(a.Title, null, new[] { a.Destruction }.Concat(a.Buttons).Append(a.Cancel).ToArray(), a.SetResult));
            MessagingCenter.Subscribe<Page, PromptArguments>(typeof(Dialogs), "Xamarin.SendPrompt", (page, a) =>
                Show(a.Title, a.Message, new[] { a.Accept, a.Cancel }, text => a.SetResult(text == a.Cancel ? null : text == a.Accept ? a.InitialValue ?? "" : text), a.InitialValue));
        }

        static void Show(string title, string message, string[] buttons, Action<string> answer, string initial = null)
        {
            var dialog = new Dialog { Title = title, Message = message, Buttons = buttons.Where(b => b != null).ToArray(), Text = initial, answer = answer };
            string text = null;
            lock (Answers)
            {
                if (Answers.Count > 0)
                {
                    text = Answers.Dequeue();
                }
                else
                {
                    Pending.Add(dialog);
                }
            }
            if (text != null)
            {
                Resolve(dialog, text);
            }
        }

        /// <summary>A text naming a button, in any case, answers with that button.</summary>
        static void Resolve(Dialog dialog, string text)
        {
            dialog.answer(dialog.Buttons.FirstOrDefault(b => string.Equals(b, text, StringComparison.OrdinalIgnoreCase)) ?? text);
        }

        /// <summary>Answers the oldest open dialog; false when none is open.</summary>
        public static bool Answer(string text)
        {
            Dialog dialog;
            lock (Answers)
            {
                dialog = Pending.FirstOrDefault();
                if (dialog == null)
                {
                    return false;
                }
                Pending.Remove(dialog);
            }
            Resolve(dialog, text);
            return true;
        }
    }
}
