/*
 * Holds the title, message and details shown by a message dialog. The constructor sets all three,
 * and each can still be changed afterwards.
 */
using Caliburn.Micro;

namespace SoldaFen.ViewModels
{
    public class UserMessageDialogViewModel : Screen
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Details { get; set; }

        public UserMessageDialogViewModel(string title, string message, string details)
        {
            Title = title;
            Message = message;
            Details = details;
        }
    }
}
