using System;
using WelteRix.softSynth;
using Xamarin.Forms;

namespace WelteRix.xamarinFormsModals
{
    /// <summary>
    /// Dropbox de Forte Reader; PlayAlong Orchestra abre su biblioteca online en su lugar.
    /// </summary>
    class DropboxModal : ContentPage
    {
        public DropboxModal(MainScreen mainScreen, SoftSynth softSynth)
        {
            Title = "Dropbox";
            this.Content = new Label { Text = "Dropbox", TextColor = Color.White };
        }
    }
}
