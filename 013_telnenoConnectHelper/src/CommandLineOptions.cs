/*
 * Defines the arguments Program's parser fills. Three positional values are required: the flow
 * type, the identity provider domain and the client id. Optional named switches set the sign-in
 * window's title and size, the dialog mode and the requested scope.
 */
using CommandLine;

namespace telneno.ConnectHelper
{
    public class CommandLineOptions
    {
        /// <summary>
        /// Program accepts only 0 and 1 here. Any other number makes Main print an error and return
        /// -400.
        /// </summary>
        [Value(0, Required = true, HelpText = "0 = Login, 1 = Logout")]
        public int Type { get; set; }
        [Value(1, Required = true, HelpText = "IDP Domain")]
        public string Auth0Domain { get; set; }
        [Value(2, Required = true, HelpText = "IDP Client Id")]
        public string Auth0ClientId { get; set; }
        [Option('t', "Title", Required = false, HelpText = "Window Title", Default = "Authenticating...")]
        public string Title { get; set; }
        [Option('w', "Width", Required = false, HelpText = "Window Width", Default = 400)]
        public int Width { get; set; }
        [Option('h', "Height", Required = false, HelpText = "Window Height", Default = 700)]
        public int Height { get; set; }
        [Option('d', "Dialog", Required = false, HelpText = "Window Dialog", Default = true)]
        public bool Dialog { get; set; }
        [Option('s', "Scope", Required = false, HelpText = "Login Permission", Default = "")]
        public string Scope { get; set; }
    }
}
