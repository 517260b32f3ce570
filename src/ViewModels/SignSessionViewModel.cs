/*
 * Collects the signature choice, an optional on-behalf-of name, a comment and a printed name for a
 * child dialog, and decides whether its accept action may run. The constructor fills the choice
 * list with localized labels, the first being the label for a missing signature type. Once a real
 * type is chosen, the SignatureType setter removes that label from the list.
 * CanExecuteAcceptCommand then checks the chosen type and each required text against its minimum
 * length.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Converters;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;

namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
    public class SignSessionViewModel : ChildWindowViewModelBase<object>
    {
        #region Private Fields

        private SignatureType? _signatureType;
        private bool _signedBehalf;
        private string _behalfOfName = string.Empty;
        private string _signComment = string.Empty;
        private string _printName = string.Empty;

        #endregion

        /// <summary>
        /// The callback and a new Guid go to the base class. Each minimum length starts at 1, so a
        /// required text must be non-empty. The minimums have public setters, so callers can raise
        /// them after construction.
        /// </summary>
        public SignSessionViewModel(Action<object> signActionCallback, bool requireComment, bool requirePrintName = true)
            :base(signActionCallback, Guid.NewGuid())
        {
            MinBehalfOfNameLength = 1;
            MinCommentLength = 1;
            MinPrintNameLength = 1;
            SigatureTypes = new ObservableCollection<string>(GetLocalizedSignatureTypes());
            RequireComment = requireComment;
            RequirePrintName = requirePrintName;
        }


        public ObservableCollection<string> SigatureTypes { get; private set; }

        public SignatureType? SignatureType
        {
            get
            {
                return _signatureType;
            }
            set
            {
                // Returning early on an equal value skips both the list edit and the change
                // notification.
                if (_signatureType == value)
                {
                    return;
                }
                
                _signatureType = value;

                // The label is removed only when a value is set. Setting the property back to null
                // does not restore it. After the first real selection the label is already gone,
                // so the Contains check finds nothing to remove.
                if (value.HasValue)
                {
                    var notSignedString = SignatureTypeConverter.Convert(default(SignatureType?));
                    if (SigatureTypes.Contains(notSignedString))
                    {
                        SigatureTypes.Remove(notSignedString);
                    }
                }
                
                OnPropertyChanged(()=> SignatureType);  
            }
        }

        public bool SignedBehalf
        {
            get { return _signedBehalf; }
            set 
            {
                _signedBehalf = value;
                OnPropertyChanged(() => SignedBehalf);
            }
        }

        public string BehalfOfName
        {
            get { return _behalfOfName; }
            set 
            {
                _behalfOfName = value;
                OnPropertyChanged(() => BehalfOfName);
            }
        }

        public int MinBehalfOfNameLength
        {
            get;
            set;
        }

        public string Comment
        {
            get { return _signComment; }
            set 
            {
                _signComment = value;
                OnPropertyChanged(() => Comment);
            }
        }

        public string PrintName
        {
            get { return _printName; }
            set 
            {
                _printName = value;
                OnPropertyChanged(() => PrintName);
            }
        }

        public bool RequireComment {get; private set;}

        public bool RequirePrintName { get; private set; }

        public int MinCommentLength
        {
            get;
            set;
        }

        public int MinPrintNameLength
        {
            get;
            set;
        }

        /// <summary>
        /// Rules are checked in order and the first failure returns false. For example, with a type
        /// chosen, RequireComment true and MinCommentLength 1, an empty comment (length 0 &lt; 1)
        /// blocks acceptance.
        /// </summary>
        public override bool CanExecuteAcceptCommand()
        {
            if (!SignatureType.HasValue)
            {
                return false;
            }

            // The on-behalf name is checked only when SignedBehalf is set. Otherwise any text in
            // BehalfOfName is ignored.
            if (SignedBehalf && BehalfOfName.Length < MinBehalfOfNameLength)
            {
                return false;
            }

            if (RequireComment && Comment.Length < MinCommentLength)
            {
                return false;
            }

            if(RequirePrintName && PrintName.Length < MinPrintNameLength)
            {
                return false;
            }

            return true;
        }

        #region Private Methods

        /// <summary>
        /// The not-signed label comes first, followed by one label per SignatureType value in the
        /// order Enum.GetValues returns them. This order matches the list shown to the user.
        /// </summary>
        private static IEnumerable<string> GetLocalizedSignatureTypes()
        {
            var signatureTypes = new List<string>();

            // A missing value means not signed
            signatureTypes.Add(SignatureTypeConverter.Convert(default(SignatureType?)));
            foreach (var st in Enum.GetValues(typeof(SignatureType)))
            {
                signatureTypes.Add(SignatureTypeConverter.Convert(st));
            }

            return signatureTypes;
        }
        #endregion
    }
}
