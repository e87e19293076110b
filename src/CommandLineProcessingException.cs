/*
 * Exception for command-line processing failures, carrying a message built from the command and
 * detail text.
 */
namespace Privaro.Test.Ft {

    public class CommandLineProcessingException : PrivaroTestException {
        /// <summary>
        /// Both arguments go to Util.Message.Fmt under the "commandlineprocessingexception" key;
        /// its result becomes the base exception message.
        /// </summary>
        public CommandLineProcessingException ( string command, string message )
            : base ( Util.Message.Fmt ( "commandlineprocessingexception",
                                     command, message ) )
        {
        }
    }
}
