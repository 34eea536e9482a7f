/*
 * Holds the three password fields of a change-password form and checks them through the
 * IDataErrorInfo indexer, which WPF bindings query by property name. Each setter goes through
 * SetProperty, so it raises change notification. The indexer first applies CheckInput's character
 * and length rules, then compares the new password with its repeat, and stores the latest message
 * in Error. IsValid only checks that all three fields are filled, so content rules reach the user
 * only through the indexer messages.
 */
using System;
using System.Linq;
using WPF.Base;
using System.ComponentModel;
using Configurator.Shared.Functional;

namespace UI.Core.Communication.Models
{
    public class PasswordModel : Model, IDataErrorInfo
    {
        private string _currentPassword;
        private string _newPassword;
        private string _newPasswordRepeat;

        public string CurrentPassword
        {
            get => _currentPassword;
            set => SetProperty(ref _currentPassword, value);
        }

        public string NewPassword
        {
            get => _newPassword;
            set => SetProperty(ref _newPassword, value);
        }

        public string NewPasswordRepeat
        {
            get => _newPasswordRepeat;
            set => SetProperty(ref _newPasswordRepeat, value);
        }

        /// <summary>
        /// A null or empty field falls to the default arm and returns null, so an untouched field
        /// shows no error. Every other arm also writes Error. For example, NewPassword "abc123"
        /// with repeat "abc12" passes CheckInput, the repeat is not empty and the two are not
        /// equal, so the result is "Passwords does not match".
        /// </summary>
        public string this[string columnName] => columnName switch
        {
            "CurrentPassword" when !string.IsNullOrEmpty(CurrentPassword) => 
                CheckInput(CurrentPassword).IsFailure 
                    ? (Error = CheckInput(CurrentPassword).Error)
                    : Error = null,
            "NewPassword" when !string.IsNullOrEmpty(NewPassword) =>
                CheckInput(NewPassword).IsFailure
                    ? (Error = CheckInput(NewPassword).Error)
                    : string.IsNullOrEmpty(NewPasswordRepeat)
                        ? Error = "Enter repeat password"
                        : NewPassword.Equals(NewPasswordRepeat) 
                            ? Error = null 
                            : Error = "Passwords does not match",
            "NewPasswordRepeat" when !string.IsNullOrEmpty(NewPasswordRepeat) =>
                CheckInput(NewPasswordRepeat).IsFailure
                    ? (Error = CheckInput(NewPasswordRepeat).Error)
                    : string.IsNullOrEmpty(NewPassword)
                        ? Error = "Please enter new password"
                        : NewPasswordRepeat.Equals(NewPassword)
                            ? HandleMatchingCase()
                            : Error = "Passwords does not match",
            _ => null
        };

        /// <summary>
        /// Holds the message from whichever column the indexer checked last, not a combined result
        /// for the whole form.
        /// </summary>
        public string Error { get; private set; }

        /// <summary>
        /// The character check runs before the length check, so "ab!" reports letters and digits
        /// rather than too short. char.IsLetterOrDigit also accepts non-ASCII Unicode letters and
        /// digits.
        /// </summary>
        private Result CheckInput(string columnValue)
        {
            if (!columnValue.All(char.IsLetterOrDigit))
            {
                return Result.Fail("Password can be letters and digits only");
            }
            
            if (columnValue.Length < 6)
            {
                return Result.Fail("Password too short");
            }

            return Result.Ok();
        }

        /// <summary>
        /// Raises PropertyChanged for NewPassword so a bound view asks for that field's error again
        /// and drops a mismatch message left over from before the repeat matched.
        /// </summary>
        private string HandleMatchingCase()
        {
            OnPropertyChanged(nameof(NewPassword));

            return Error = null;
        }

        /// <summary>
        /// The assignments go through the property setters, so each raises change notification, and
        /// the indexer then returns null for all three empty fields.
        /// </summary>
        public void Reset()
        {
            CurrentPassword = string.Empty;
            NewPassword = string.Empty;
            NewPasswordRepeat = string.Empty;
        }

        /// <summary>
        /// Returns the first empty field in the order current, new, repeat; it does not apply
        /// CheckInput or check that the new and repeat values match.
        /// </summary>
        public Result IsValid()
        {
            if (string.IsNullOrEmpty(CurrentPassword))
            {
                return Result.Fail("CurrentPassword is empty");
            }

            if (string.IsNullOrEmpty(NewPassword))
            {
                return Result.Fail("NewPassword is empty");
            }

            if (string.IsNullOrEmpty(NewPasswordRepeat))
            {
                return Result.Fail("NewPasswordRepeat is empty");
            }

            return Result.Ok();
        }
    }
}
