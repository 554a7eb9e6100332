/*
 * Gender with stored values 0 for male and 1 for female.
 */
namespace Cylevo.CS3.Model.Common
{
    public enum Gender
    {
        Male = 0,
        Female = 1
    }
}
