/*
 * Holds one agreement's text and whether it was accepted. Setting IsAccepted always raises
 * PropertyChanged, even for the same value, which TermsOfUseViewModel relies on to recompute
 * CanAccept.
 */
using Caliburn.Micro;

namespace SoldaFen.ViewModels
{
    public sealed class AgreementViewModel : Screen
    {
        private bool _isAccepted;

        public AgreementViewModel(string agreement)
        {
            Text = agreement;
        }

        public string Text { get; }

        public bool IsAccepted
        {
            get { return _isAccepted; }
            set
            {
                _isAccepted = value;
                NotifyOfPropertyChange();
            }
        }
    }
}
