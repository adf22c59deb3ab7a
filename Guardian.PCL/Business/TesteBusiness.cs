/*
 * Declares an empty class deriving from BaseBusiness, with no members of its own.
 */
namespace Guardian.PCL.Business
{
    public class TesteBusiness : BaseBusiness
    {
    }
}
