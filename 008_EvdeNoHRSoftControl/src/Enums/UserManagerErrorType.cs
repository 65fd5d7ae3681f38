/*
 * Error kinds for user handling: validation, duplicates, rejected login, blocked accounts, save
 * failures and failed lookups. Undefined is zero.
 */
namespace EvdeNo.HRSoftControl.Enums
{
    public enum UserManagerErrorType
    {
        Undefined,
        NameIsMandatoryField,

        UserWasNull,
        UserDataNotValid,
        UserDublicateFound,
        UserHasOneOrMoreInvalidFields,
        UserWasNullOrPasswordIncorrect,
        UserIsBlockedOrDeleted,
        CouldNotSaveUserData,
        UserNotFound,
    }
}
