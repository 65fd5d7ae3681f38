/*
 * Names the error kinds for profile handling: saving failures, validation of documents, profiles,
 * tree nodes and archives, and null parameters. Undefined is zero.
 */
namespace EvdeNo.HRSoftControl.Enums
{
    public enum ProfileManagerErrorType
    {
        Undefined,
        CouldNotSaveDocument,
        DocumentDataNotValid,
        DocumentHasOneOrMoreInvalidFields,
        ProfileHasOneOrMoreInvalidFields,
        ProfileDataNotValid,
        ProfileTreeNodeHasOneOrMoreInvalidFields,
        ProfileTreeNodeDataNotValid,
        OneOrMoreParameterWasNull,
        ArchiveDataNotValid,
        ArchiveHasOneOrMoreInvalidFields,
    }
}
