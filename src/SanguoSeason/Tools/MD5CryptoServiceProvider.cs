/*
 * Declares an empty class deriving from MD5 that adds no members.
 */
namespace SanguoSeason.Tools
{
    public class MD5CryptoServiceProvider : MD5
    {
    }
}
