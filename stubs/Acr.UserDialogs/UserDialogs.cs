// Stand-in for the Acr.UserDialogs package (not served here): only the members the app calls.
// Dialogs are shown as lines on the host's console; a confirm waits for the user's answer there
// (the start program's "yes" and "no" commands, or a test's own call of Answer).
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public enum MaskType { Black, Gradient, Clear, None }

    public class AlertConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; }
        public Action OnAction { get; set; }
    }

    public interface IProgressDialog
    {
        int PercentComplete { get; set; }
        void Hide();
    }

    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        IDisposable Alert(AlertConfig config);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
        IDisposable Toast(string title, TimeSpan? dismissTimer = null);
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; } = new UserDialogs();

        /// <summary>Every line shown, oldest first.</summary>
        public static readonly ConcurrentQueue<string> Shown = new ConcurrentQueue<string>();
        /// <summary>Where the lines go; the console unless the host says otherwise.</summary>
        public static Action<string> Output = Console.WriteLine;
        static TaskCompletionSource<bool> pendingConfirm;

        public static void Show(string line) { Shown.Enqueue(line); Output?.Invoke(line); }

        /// <summary>The user's answer to the open confirm; false when none is open.</summary>
        public static bool Answer(bool ok) => Interlocked.Exchange(ref pendingConfirm, null)?.TrySetResult(ok) ?? false;

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            Show($"[alert] {title}: {message} [{okText}]");
            // Disposing this handle does nothing here, whereas in Acr.UserDialogs disposing the
            // returned handle closes the alert.
            return new Closer(null);
        }

        public IDisposable Alert(AlertConfig config)
        {
            Show($"[alert] {config.Title}: {config.Message} [{config.OkText}]");
            return new Closer(() => Show($"[alert closed] {config.Title}"));
        }

        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            Show($"[alert] {title}: {message} [{okText}]");
            // Without a token the task is complete at once, unlike Acr.UserDialogs, where it
            // completes only when the user closes the alert.
            if (cancelToken == null) return Task.CompletedTask;
            var done = new TaskCompletionSource<bool>();
            cancelToken.Value.Register(() => { Show($"[alert closed] {title}"); done.TrySetCanceled(); });
            return done.Task;
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            // The cancellation token is ignored here, whereas in Acr.UserDialogs cancelling it
            // closes the confirm.
            var answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Interlocked.Exchange(ref pendingConfirm, answer)?.TrySetResult(false);
            Show($"[confirm] {title}: {message} [{okText}/{cancelText}]");
            return answer.Task;
        }

        public IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            // The show flag is ignored, so the dialog always shows, whereas in Acr.UserDialogs
            // passing false creates it hidden.
            Show($"[progress] {title}: 0%");
            return new ProgressDialog(title);
        }

        public IDisposable Toast(string title, TimeSpan? dismissTimer = null)
        {
            Show($"[toast] {title}");
            return new Closer(null);
        }

        class ProgressDialog : IProgressDialog
        {
            readonly string title;
            int percent;
            public ProgressDialog(string title) { this.title = title; }
            public int PercentComplete
            {
                get => percent;
                set { percent = value; Show($"[progress] {title}: {value}%"); }
            }
            public void Hide() => Show($"[progress closed] {title}");
        }

        class Closer : IDisposable
        {
            Action close;
            public Closer(Action close) { this.close = close; }
            public void Dispose() { Interlocked.Exchange(ref close, null)?.Invoke(); }
        }
    }
}
