/*
 * Lists three ways of deciding that a version counts as a new major one.
 */
namespace AbApi
{
    public enum NewMajorVersionDefinedBy
    {
        HigherMajorVersionNumber, HigherAppYear, HigherAppYearAndMajorVersionNumber
    }
}
