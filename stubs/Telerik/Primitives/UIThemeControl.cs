// Stand-in for Telerik's UI theme namespace, which 003's MainActivity imports and uses nothing from: a namespace exists only with a public type in it.
namespace Telerik.XamarinForms.UIThemeControl
{
    public static class UIThemes
    {
    }
}
