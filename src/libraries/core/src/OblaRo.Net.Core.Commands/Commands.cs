/*
 * Declares command categories, hotkeys described by display strings, and commands that each hold a
 * display name, a category and an optional hotkey. The Commands registry creates the default
 * commands in its constructor. Hotkeyed filters the registry on each enumeration. Stop Presenting
 * is created by PresentationCommands and registered by reference, so Presentation.StopPresenting
 * and the registry entry are the same object.
 */
using System.Collections.Generic;
using System.Linq;

namespace OblaRo.Commands
{
    public enum CommandCategory
    {
        General,
        Annotation,
        Presentation,
        Designation,
        Media,
        Playback
    }

    public class Hotkey
    {
        public Hotkey(string displayName)
        {
            DisplayName = displayName;
        }

        /// <summary>The keys as shown to the user, such as "Ctrl+O".</summary>
        public string DisplayName { get; }

        /// <summary>
        /// True for a null or empty display name; a command with no hotkey at all has a null Hotkey
        /// instead.
        /// </summary>
        public bool IsNone => string.IsNullOrEmpty(DisplayName);
    }

    public class Command
    {
        public Command(string displayName, CommandCategory category, string? hotkey = null)
        {
            DisplayName = displayName;
            // Starts equal to the display name; any line breaks are set afterwards through the
            // setter.
            DisplayNameMultiLine = displayName;
            Category = category;
            // A null string leaves Hotkey null; an empty string creates a Hotkey whose IsNone is
            // true, and that command still counts in Hotkeyed, which tests only for null.
            Hotkey = hotkey is null ? null : new Hotkey(hotkey);
        }

        public string DisplayName { get; }

        /// <summary>The display name broken into lines with '\n' where it is too long for one.</summary>
        public string DisplayNameMultiLine { get; set; }

        public CommandCategory Category { get; }

        public Hotkey? Hotkey { get; set; }

        /// <summary>Whether the user may not change the hotkey.</summary>
        public bool IsHotkeyReadOnly { get; set; }
    }

    public class PresentationCommands
    {
        public Command StopPresenting { get; } = new("Stop Presenting", CommandCategory.Presentation, "Esc");
    }

    public interface ICommands
    {
        /// <summary>The commands that have a hotkey.</summary>
        IEnumerable<Command> Hotkeyed { get; }

        PresentationCommands Presentation { get; }
    }

    /// <summary>The registry of the application's commands, holding the default commands of each category.</summary>
    public class Commands : ICommands
    {
        /// <summary>
        /// Kept in registration order.
        /// </summary>
        private readonly List<Command> _commands = new();

        public Commands()
        {
            Register(new Command("Open Case", CommandCategory.General, "Ctrl+O"));
            Register(new Command("Search", CommandCategory.General, "Ctrl+F"));
            Register(new Command("Full Screen", CommandCategory.General, "F11"));
            Register(new Command("Highlight", CommandCategory.Annotation, "H"));
            Register(new Command("Arrow", CommandCategory.Annotation, "A"));
            Register(new Command("Clear Annotations", CommandCategory.Annotation, "Ctrl+Delete"));
            Register(new Command("Present", CommandCategory.Presentation, "F5"));
            // Property initializers run before the constructor body, so Presentation already
            // exists here.
            Register(Presentation.StopPresenting);
            Register(new Command("Next Item", CommandCategory.Presentation, "Right"));
            Register(new Command("Next Item (Alternate)", CommandCategory.Presentation, "Page Down"));
            Register(new Command("Next Designation", CommandCategory.Designation, "Ctrl+Right"));
            Register(new Command("Previous Designation", CommandCategory.Designation, "Ctrl+Left"));
            Register(new Command("Zoom In", CommandCategory.Media, "+"));
            Register(new Command("Zoom Out", CommandCategory.Media, "-"));
            Register(new Command("Rotate Clockwise", CommandCategory.Media, "R"));
            Register(new Command("Play / Pause", CommandCategory.Playback, "Space"));
            Register(new Command("Stop Playback", CommandCategory.Playback, "S"));
        }

        public PresentationCommands Presentation { get; } = new();

        /// <summary>
        /// Evaluated on every enumeration, so it reflects commands registered later and hotkeys
        /// replaced through the setter.
        /// </summary>
        public IEnumerable<Command> Hotkeyed => _commands.Where(c => c.Hotkey is not null);

        public void Register(Command command)
        {
            // Nothing checks for duplicates; registering a command twice lists it twice in
            // Hotkeyed.
            _commands.Add(command);
        }
    }
}
