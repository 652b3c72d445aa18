/*
 * Wraps text in a LogMessage with a category and passes it through Route to RaiseMessage; Handle
 * drops text while IsEnabled is false.
 */
using System;

    public static partial class DriverScanner
    {
        /// <summary>
        /// The single point where all three senders hand off their messages.
        /// </summary>
        private static void Route(LogMessage message)
        {
            RaiseMessage(message);
        }

        private static void SendDefault(string text)
        {
            Route(new LogMessage(LogCategories.a, text));
        }

        private static void SendErrorDetail(string text)
        {
            Route(new LogMessage(LogCategories.h, text));
        }

        private static void Handle(string text)
        {
            // This check applies only here; SendDefault forwards regardless.
            if (!IsEnabled)
            {
                return;
            }
            Route(new LogMessage(LogCategories.a, text));
        }
    }
