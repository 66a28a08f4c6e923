/*
 * Display choices for a card, each tagged with a Description attribute holding its text.
 */
using System.ComponentModel;
namespace ScanWinUi.Controls
{
    public enum CardDisplayOptions
    {
        [Description("Default")] Default,
        [Description("Dominant")] Dominant,
        [Description("Discreet")] Discreet
    }
}
