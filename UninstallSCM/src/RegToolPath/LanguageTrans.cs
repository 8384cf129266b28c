/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
using System.Configuration.Provider;
using Microsoft.Win32;
namespace RegToolPath
{
    class LanguageTrans
    {
        public LanguageTrans()
        {

        }
    }
}
