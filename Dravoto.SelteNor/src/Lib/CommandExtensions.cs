using System.Windows.Input;
using Xamarin.Forms;

namespace Dravoto.SelteNor.Lib
{
    /// <summary>
    /// Lets the view models' commands, declared as ICommand, re-query CanExecute like a Command.
    /// </summary>
    public static class CommandExtensions
    {
        public static void ChangeCanExecute(this ICommand command)
        {
            (command as Command)?.ChangeCanExecute();
        }
    }
}
