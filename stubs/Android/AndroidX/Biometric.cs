// Stand-in for AndroidX Biometric: no sensor; a prompt waits until the device answers it (a match, a
// finger that does not match, or an error such as the user cancelling), and the answer reaches the
// app's callback through the executor it gave.
using System;
using Android.Content;

namespace AndroidX.Biometric
{
    public class BiometricManager : Java.Lang.Object
    {
        public const int BiometricSuccess = 0;
        public const int BiometricErrorNoHardware = 12;
        public const int BiometricErrorNoneEnrolled = 11;

        /// <summary>Whether the device has a fingerprint enrolled; the device can change it.</summary>
        public static bool Enrolled { get; set; } = true;

        private BiometricManager() { }

        public static BiometricManager From(Context context) => new BiometricManager();

        public int CanAuthenticate(int authenticators) => Enrolled ? BiometricSuccess : BiometricErrorNoneEnrolled;

        public static class Authenticators
        {
            public const int BiometricStrong = 0x000F;
            public const int BiometricWeak = 0x00FF;
            public const int DeviceCredential = 0x8000;
        }
    }

    public class BiometricPrompt : Java.Lang.Object
    {
        public const int ErrorUserCanceled = 10;
        public const int ErrorNegativeButton = 13;

        private static BiometricPrompt showing;

        private readonly Java.Util.Concurrent.IExecutor executor;
        private readonly AuthenticationCallback callback;

        public BiometricPrompt(AndroidX.Fragment.App.FragmentActivity activity, Java.Util.Concurrent.IExecutor executor, AuthenticationCallback callback)
        {
            this.executor = executor;
            this.callback = callback;
        }

        /// <summary>The prompt on screen, or null.</summary>
        public static BiometricPrompt Showing => showing;

        /// <summary>What the prompt on screen asks (title and subtitle).</summary>
        public PromptInfo Info { get; private set; }

        public void Authenticate(PromptInfo info)
        {
            Info = info;
            showing = this;
            Android.Host.Raise("biometric prompt: " + info.Title);
        }

        public void CancelAuthentication()
        {
            if (showing == this)
            {
                showing = null;
            }
        }

        /// <summary>The device's answer: a finger (or the device credential) that matches.</summary>
        public void Succeed()
        {
            CancelAuthentication();
            Run(() => callback.OnAuthenticationSucceeded(new AuthenticationResult()));
        }

        /// <summary>The device's answer: a finger that does not match; the prompt stays.</summary>
        public void Fail() => Run(callback.OnAuthenticationFailed);

        /// <summary>The device's answer: an error (for example ErrorUserCanceled) ends the prompt.</summary>
        public void Error(int errorCode, string message)
        {
            CancelAuthentication();
            Run(() => callback.OnAuthenticationError(errorCode, new Java.Lang.String(message)));
        }

        private void Run(Action action) => executor.Execute(new Java.Lang.Runnable(action));

        public class AuthenticationResult : Java.Lang.Object
        {
        }

        public abstract class AuthenticationCallback : Java.Lang.Object
        {
            public virtual void OnAuthenticationError(int errorCode, Java.Lang.ICharSequence errString) { }
            public virtual void OnAuthenticationFailed() { }
            public virtual void OnAuthenticationSucceeded(AuthenticationResult result) { }
        }

        public class PromptInfo : Java.Lang.Object
        {
            private PromptInfo() { }

            public string Title { get; private set; }
            public string Subtitle { get; private set; }
            public int AllowedAuthenticators { get; private set; }
            public bool IsConfirmationRequired { get; private set; } = true;

            public class Builder : Java.Lang.Object
            {
                private readonly PromptInfo info = new PromptInfo();

                public Builder SetTitle(string title) { info.Title = title; return this; }
                public Builder SetSubtitle(string subtitle) { info.Subtitle = subtitle; return this; }
                public Builder SetAllowedAuthenticators(int allowedAuthenticators) { info.AllowedAuthenticators = allowedAuthenticators; return this; }
                public Builder SetConfirmationRequired(bool confirmationRequired) { info.IsConfirmationRequired = confirmationRequired; return this; }

                public PromptInfo Build()
                {
                    if (string.IsNullOrEmpty(info.Title))
                    {
                        throw new Java.Lang.IllegalArgumentException("Title must be set and non-empty.");
                    }
                    return info;
                }
            }
        }
    }
}
