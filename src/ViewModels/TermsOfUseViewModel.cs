/*
 * Creates the agreement screens from two resource texts through the injected factory, terms first
 * and privacy second. It keeps CanAccept current by re-raising it whenever any agreement reports a
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using SoldaFen.Abstractions;
using SoldaFen.Properties;

namespace SoldaFen.ViewModels
{
    /// <summary>
    /// One agreement screen per agreement. Accept closes the terms once every agreement is
    /// accepted; Decline quits the application.
    /// </summary>
    public sealed class TermsOfUseViewModel : Screen
    {
        private readonly IApplication _application;

        public TermsOfUseViewModel(IApplication application, Func<string, AgreementViewModel> createAgreementViewModel)
        {
            _application = application;
            DisplayName = Resources.TermsOfUseTitle;
            Agreements = new[] { Resources.TermsOfUseAgreement, Resources.PrivacyPolicyAgreement }
                .Select(createAgreementViewModel)
                .ToList();
            foreach (var agreement in Agreements)
            {
                // Any property change on an agreement, not only IsAccepted, re-raises CanAccept.
                // These handlers are never removed, and the agreements were created by this
                // screen.
                agreement.PropertyChanged += (sender, e) => NotifyOfPropertyChange(nameof(CanAccept));
            }
        }

        public IReadOnlyList<AgreementViewModel> Agreements { get; }

        public bool CanAccept => Agreements.All(agreement => agreement.IsAccepted);

        /// <summary>
        /// Caliburn uses CanAccept as the guard for Accept. This check also covers direct calls,
        /// which return a completed task without closing the screen.
        /// </summary>
        public Task Accept() => CanAccept ? TryCloseAsync() : Task.CompletedTask;

        public void Decline() => _application.Quit();
    }
}
