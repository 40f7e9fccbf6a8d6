/*
 * Both Write overloads ignore their arguments and do nothing, so calls produce no output.
 */
namespace LorreNor.Common
{
    public static class Debug
    {
        public static void Write(object sender, string message)
        {
            
        }

        public static void Write(string message)
        {

        }
    }
}
