/*
 * Turns command-line flags into one request to the mode service on the local loopback address and
 * reports the outcome as a process exit code. Main connects first, then scans the arguments; the
 * first recognised flag picks get, set, sync or help and returns at once. Get and sync turn the
 * resulting InputMode into a mode exit code through GetExitCodeFromInputMode, while set and all
 * failures give Success or an error code. Exceptions thrown while a command runs become
 * ErrorCommandFailed.
 */
using System;
using telneno;
using telneno.InputModeControl;

namespace telneno.InputModeControl
{
    internal static class Program
    {
        /*
         * Arguments are given at the launch of the application.
         * They are passed to the function via a string array.
         */

        static ExitCode GetExitCodeFromInputMode(InputMode eSystemCode)
        {
            // Any mode without a case here, such as Unknown, maps to ErrorUnknownInputMode rather than a
            // mode exit code.
            switch (eSystemCode)
            {
                case InputMode.Movie:
                    {
                        return ExitCode.ModeMovie;
                    }
                case InputMode.Game:
                    {
                        return ExitCode.ModeGame;
                    }
                case InputMode.Idhc:
                    {

                        return ExitCode.ModeIdhc;
                    }
                case InputMode.AdaptiveAudio:
                    {
                        return ExitCode.ModeAdaptiveAudio;
                    }
                default:
                    {
                        InputModeControlHelper.LogError("Unknown input mode");
                        return ExitCode.ErrorUnknownInputMode;
                    }
            }
        }

        /// <summary>
        /// A timed-out read gives ErrorCommandFailed. A reply whose mode field could not be parsed
        /// still counts as success in InputModeControl.GetMode, arrives here as Unknown and so
        /// leaves as ErrorUnknownInputMode.
        /// </summary>
        private static int GetMode(InputModeControl oInputModeControl)
        {
            if (oInputModeControl.GetMode(out InputMode eInputMode))
            {
                return (int)GetExitCodeFromInputMode(eInputMode);
            }
            else
            {
                return (int)ExitCode.ErrorCommandFailed;
            }
        }

        /// <summary>
        /// nIndex points at the set flag, and the mode is taken only from the argument right after
        /// it, so for "-s 2" aArgs[1] is parsed. A set flag that is the last argument has no mode
        /// and yields ErrorInvalidArgument.
        /// </summary>
        private static int SetMode(string[] aArgs, int nIndex, InputModeControl oInputModeControl)
        {
            if ((nIndex + 1) < aArgs.Length)
            {
                // Both checks must pass: "abc" fails int.TryParse and a number with no InputMode
                // member fails Enum.IsDefined, each giving ErrorInvalidArgument. A defined member
                // outside the four modes SetMode can convert, such as Unknown, passes here but
                // makes SetMode return false, so it gives ErrorCommandFailed instead.
                if (int.TryParse(aArgs[nIndex + 1], out int nReceivedMode) && Enum.IsDefined(typeof(InputMode), nReceivedMode))
                {
                    // SetMode returns true when the write's reply arrives before the timeout, so
                    // Success does not mean the service accepted the mode.
                    if (oInputModeControl.SetMode((InputMode)nReceivedMode, true))
                    {
                        return (int)ExitCode.Success;
                    }
                    else
                    {
                        return (int)ExitCode.ErrorCommandFailed;
                    }
                }
                else
                {
                    InputModeControlHelper.LogError($"Invalid input mode: {aArgs[nIndex + 1]}");
                    return (int)ExitCode.ErrorInvalidArgument;
                }
            }
            else
            {
                InputModeControlHelper.LogError("No input mode found in arguments");
                return (int)ExitCode.ErrorInvalidArgument;
            }
        }

        /// <summary>
        /// Sync writes back whatever GetMode read, or the default Game mode when the read timed
        /// out. If the read succeeded but gave Unknown, the write cannot be encoded, SetMode
        /// returns false and the result is ErrorCommandFailed; otherwise the exit code names the
        /// mode that was written.
        /// </summary>
        private static int Sync(InputModeControl oInputModeControl)
        {
            if (oInputModeControl.Sync(out InputMode eInputMode))
            {
                return (int)GetExitCodeFromInputMode(eInputMode);
            }
            else
            {
                return (int)ExitCode.ErrorCommandFailed;
            }
        }

        /// <summary>
        /// Flags are compared whole and case-sensitively with the default string equality, so "-G"
        /// or "--get=1" is not recognised.
        /// </summary>
        private static readonly string[] aGetCmds = ["-g", "--get"];
        private static readonly string[] aSetCmds = ["-s", "--set"];
        private static readonly string[] aSyncCmds = ["-y", "--sync"];
        private static readonly string[] aHelpCmds = ["-h", "--help", "help", "/help"];


        private static void PrintHelp()
        {
            System.Text.StringBuilder oStringBuilder = new();
            oStringBuilder.AppendLine("InputModeControl arguments:\n");

            oStringBuilder.AppendLine(string.Join(", ", aGetCmds));
            oStringBuilder.AppendLine("\tGet the input mode (TELNENO Coded Video = 1, TELNENO Coded Gaming = 2, Adaptive Gaming = 3, Adaptive Audio = 4)\n");

            // Joining with " {mode}, " and then appending " {mode}" prints "-s {mode}, --set
            // {mode}".
            oStringBuilder.AppendLine(string.Join(" {mode}, ", aSetCmds) + " {mode}");
            oStringBuilder.AppendLine("\tSet the input mode ({mode}: TELNENO Coded Video = 1, TELNENO Coded Gaming = 2, Adaptive Gaming = 3, Adaptive Audio = 4)\n");

            oStringBuilder.AppendLine(string.Join(", ", aSyncCmds));
            oStringBuilder.AppendLine("\tSynchronise the current mode\n");

            oStringBuilder.AppendLine(string.Join(", ", aHelpCmds));
            oStringBuilder.AppendLine("\tPrint this help\n");

            Console.Write(oStringBuilder);
        }

        /// <summary>
        /// The connection is made before arguments are read, so even help or an empty argument list
        /// fails with ErrorConnectionFailed when the service is unreachable.
        /// </summary>
        static int Main(string[] aArgs)
        {
            InputModeControl oInputModeControl = new();

            try
            {
                oInputModeControl.Connect();
            }
            catch (Exception e)
            {
                InputModeControlHelper.LogError($"Failed to connect to MotionEngine: {e.Message}");
                return (int)ExitCode.ErrorConnectionFailed;
            }

            try
            {
                // Arguments before the first recognised flag are skipped without a message, so "x
                // -g" still runs get. Everything after the chosen flag, other than the mode value
                // of set, is ignored.
                for (int nIndex = 0; nIndex < aArgs.Length; nIndex++)
                {
                    if (aGetCmds.Contains(aArgs[nIndex]))
                    {
                        return GetMode(oInputModeControl);
                    }
                    else if (aSetCmds.Contains(aArgs[nIndex]))
                    {
                        return SetMode(aArgs, nIndex, oInputModeControl);
                    }
                    else if (aSyncCmds.Contains(aArgs[nIndex]))
                    {
                        return Sync(oInputModeControl);
                    }
                    else if (aHelpCmds.Contains(aArgs[nIndex]))
                    {
                        PrintHelp();
                        return (int)ExitCode.Success;
                    }
                }
            }
            catch (Exception e)
            {
                InputModeControlHelper.LogError($"Command failed: {e.Message}");
                return (int)ExitCode.ErrorCommandFailed;
            }

            // This is reached only when no argument matched a flag; an unmatched non-empty list is
            // logged whole before returning.
            if (aArgs.Length > 0)
            {
                InputModeControlHelper.LogError($"Arguments not supported: {string.Join(" ", aArgs)}");
            }
            else
            {
                PrintHelp();
            }

            // Printing help for an empty argument list still returns ErrorInvalidArgument, unlike
            // an explicit help flag.
            return (int)ExitCode.ErrorInvalidArgument;
        }
    }
}
