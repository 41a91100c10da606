// Stand-in for QuestPDF, which no package registry here serves.
namespace QuestPDF
{
    public static class Settings
    {
        public static int DocumentLayoutExceptionThreshold { get; set; } = 250;

        public static bool EnableCaching { get; set; }

        public static bool EnableDebugging { get; set; }
    }
}
