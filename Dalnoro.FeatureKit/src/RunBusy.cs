/*
 * Wraps one piece of work between setBusy(true) and setBusy(false), in async and synchronous
 * forms. It reports whether the work succeeded and routes any exception to onError.
 */
using System;
using System.Threading.Tasks;

namespace Dalnoro.FeatureKit.Ui
{
    public static class RunBusy
    {
        public static async Task<bool> RunAsync(
            Action<bool> setBusy,
            Func<Task> work,
            Action<Exception> onError)
        {
            if (setBusy == null) throw new ArgumentNullException("setBusy");
            if (work == null) throw new ArgumentNullException("work");
            if (onError == null) throw new ArgumentNullException("onError");

            setBusy(true);
            try
            {
                // Resumes on the captured context, so onError and setBusy(false) run on the
                // caller's UI thread when called from one.
                await work().ConfigureAwait(true);
                return true;
            }
            catch (Exception ex)
            {
                // The exception goes to the handler and is not rethrown, so callers get false
                // instead of an exception.
                onError(ex);
                return false;
            }
            finally
            {
                // Runs after success and after onError, even if onError itself throws, so the busy
                // state is always cleared.
                setBusy(false);
            }
        }

        public static bool Run(
            Action<bool> setBusy,
            Action work,
            Action<Exception> onError)
        {
            if (setBusy == null) throw new ArgumentNullException("setBusy");
            if (work == null) throw new ArgumentNullException("work");
            if (onError == null) throw new ArgumentNullException("onError");

            setBusy(true);
            try
            {
                work();
                return true;
            }
            catch (Exception ex)
            {
                onError(ex);
                return false;
            }
            finally
            {
                setBusy(false);
            }
        }
    }
}
