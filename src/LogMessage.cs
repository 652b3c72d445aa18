using System;

/// <summary>
/// Kinds of log text: a information, d instruction to the user, g warning, h error detail.
/// </summary>
public enum LogCategories
{
    a = 0,
    d = 3,
    g = 6,
    h = 7
}

/// <summary>
/// c and d mark the start and the end of a batch of license lines.
/// </summary>
public enum ServiceAction
{
    c = 2,
    d = 3
}

public delegate void ChangeHandler(object sender, LogMessage message);

/// <summary>
/// Marks the detector classes; it has no members of its own.
/// </summary>
public interface DetectorBase
{
}

/// <summary>
/// One line for the message log, or a batch marker when Action is set.
/// </summary>
public class LogMessage
{
    public object Source { get; private set; }
    public LogCategories Category { get; private set; }
    public string Text { get; private set; }
    public bool IsHeading { get; private set; }
    public ServiceAction? Action { get; private set; }

    public LogMessage(LogCategories category, string text)
        : this(null, category, text)
    {
    }

    public LogMessage(LogCategories category, string text, bool heading)
        : this(null, category, text)
    {
        IsHeading = heading;
    }

    public LogMessage(object source, LogCategories category, string text)
    {
        Source = source;
        Category = category;
        Text = text;
    }

    public LogMessage(ServiceAction action)
    {
        Action = action;
        Text = "";
    }
}
