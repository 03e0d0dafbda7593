/*
 * Declares an empty view model whose only member is a parameterless constructor.
 */
using CallAdmin.Core;
using System.Windows;
using Microsoft.Toolkit.Uwp.Notifications;

namespace CallAdmin.MVVM.ViewModel.Manager
{
    class UCViewModel
    {
        public UCViewModel()
        {
        }
    }
}
