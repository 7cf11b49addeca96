/*
 * Serves MVVM Light dialog requests with modal WPF message boxes shown on the calling thread. Each
 * method that shows a box returns an already completed Task, so callers that await it resume only
 * after the user closes the box.
 */
using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Views;
using System.Windows;

namespace Sdmt
{
    public class DialogService : IDialogService
    {
       
        /// <summary>
        /// Blocks until the box closes and returns a completed Task.
        /// </summary>
        public Task ShowMessageBox(string message, string title)
        {
            MessageBox.Show(message, title);

            return Task.CompletedTask;
        }

        public Task ShowError(Exception error, string title, string buttonText, Action afterHideCallback)
        {
            throw new NotImplementedException();
        }

        public Task ShowError(string message, string title, string buttonText, Action afterHideCallback)
        {
            throw new NotImplementedException();
        }

        public Task ShowMessage(string message, string title)
        {
            MessageBox.Show(message, title);

            return Task.CompletedTask;
        }

        public Task ShowMessage(string message, string title, string buttonText, Action afterHideCallback)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The button captions are never displayed. A confirm text equal to "ok" in any letter case
        /// picks a Yes/No box, and any other text, including null, picks an OK/Cancel box.
        /// </summary>
        public Task<bool> ShowMessage(string message, string title, string buttonConfirmText, string buttonCancelText, Action<bool> afterHideCallback)
        {
            MessageBoxResult modalResult;
            if (buttonConfirmText != null && buttonConfirmText.Equals("ok", StringComparison.InvariantCultureIgnoreCase))
            {
                modalResult = MessageBox.Show(message, title, MessageBoxButton.YesNo);
            }
            else
            {
                modalResult = MessageBox.Show(message, title, MessageBoxButton.OKCancel);
            }
            // The result is true for Yes or OK and false for any other outcome. For example,
            // pressing No in the Yes/No box gives false.
            return  Task.FromResult( modalResult == MessageBoxResult.Yes || modalResult == MessageBoxResult.OK);
        }
    }
}
