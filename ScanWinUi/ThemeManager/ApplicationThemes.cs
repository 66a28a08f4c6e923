/*
 * Theme choices, each with a Display attribute whose Name gives its shown label.
 */
using System.ComponentModel.DataAnnotations;

namespace ScanWinUi.ThemeManager
{
    public enum ApplicationThemes
    {
        [Display(Name = "Dark")]
        Dark ,
        [Display(Name = "Light")]
        Light,
    }
}
