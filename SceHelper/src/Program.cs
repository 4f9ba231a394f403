/*
 * Serves one command over a named pipe called SceHelper and then exits. Main waits for a single
 * client and reads one command line. It attaches to Skype through CommunicationManager.Init, then
 * lets the matching method read its arguments and write its reply on the same pipe, and finishes
 * with an OK line. Exceptions thrown inside Main are logged as fatal and end the process with exit
 * code -1. The unhandled-exception handler does the same for anything that reaches it, logging
 * only the innermost exception.
 */
using Common;
using System;
using System.IO;
using System.IO.Pipes;
using System.Reflection;

namespace SceHelper
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                //Set up a handler to catch all exceptions
                AppDomain currentDomain = AppDomain.CurrentDomain;
                currentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionHandler);

                //Log start up info
                Logger.GetLogger().Info("Program was started. Version: " + Assembly.GetExecutingAssembly().GetName().Version.ToString());

                //Start communicator and handle single command
                CommunicationManager cm = new CommunicationManager();

                // The pipe carries both directions, so requests and replies share one stream. The
                // server accepts a single connection before the using block closes it.
                using (NamedPipeServerStream pipeServer = new NamedPipeServerStream("SceHelper", PipeDirection.InOut))
                {
                    pipeServer.WaitForConnection();
                    using (StreamReader sr = new StreamReader(pipeServer))
                    using (StreamWriter sw = new StreamWriter(pipeServer))
                    {
                        //Wait for a command
                        sw.AutoFlush = true;

                        // AutoFlush, set just above, makes each WriteLine reach the client at
                        // once. PlaceCall's status dialogue needs this, because the client waits
                        // for each answer before sending its next line.
                        string command = sr.ReadLine();
                        // Every known command attaches first, since each CommunicationManager
                        // method needs the Skype object set by Init. OK is written only when the
                        // method returns without throwing.
                        switch (command)
                        {
                            case "Init":
                                cm.Init();
                                sw.WriteLine("OK");
                                break;
                            case "Contact list users":
                                cm.Init();
                                cm.ContactListUsers(sw);
                                sw.WriteLine("OK");
                                break;
                            case "Contact list numbers":
                                cm.Init();
                                cm.ContactListNumbers(sw);
                                sw.WriteLine("OK");
                                break;
                            case "Search for users":
                                cm.Init();
                                cm.SearchForUsers(sw, sr);
                                sw.WriteLine("OK");
                                break;
                            case "Send message":
                                cm.Init();
                                cm.SendMessage(sr);
                                sw.WriteLine("OK");
                                break;
                            case "Send SMS":
                                cm.Init();
                                cm.SendSMS(sr);
                                sw.WriteLine("OK");
                                break;
                            case "Place call":
                                cm.Init();
                                cm.PlaceCall(sw, sr);
                                sw.WriteLine("OK");
                                break;
                            case "Save all contacts":
                                cm.Init();
                                cm.SaveAllContacts(sr);
                                sw.WriteLine("OK");
                                break;
                            case "Save all contacts names only":
                                cm.Init();
                                cm.SaveAllContactsNamesOnly(sr);
                                sw.WriteLine("OK");
                                break;
                            case "Save all contacts phones only":
                                cm.Init();
                                cm.SaveAllContactsPhonesOnly(sr);
                                sw.WriteLine("OK");
                                break;
                            // An unknown command, or null when the client disconnects without
                            // writing, is only logged, and the client receives no reply at all.
                            default:
                                Logger.GetLogger().Warn("Unknown command: " + command);
                                break;
                        }
                    }
                }

                Logger.GetLogger().Info("Program was successfully stopped.");
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Fatal("SCE_helper fatal error." + ex);

                // The client sees no OK line, and the process ends with exit code -1.
                Environment.Exit(-1);
            }
        }

        //Unhandled Exception handling
        static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            // Logs the innermost exception of the chain instead of the outer wrapper, then
            // terminates the process with exit code -1.
            EndApplication(GetInnerLast((Exception)args.ExceptionObject));
        }
        static Exception GetInnerLast(Exception ex)
        {
            // Follows InnerException to the end of the chain. A TargetInvocationException wrapping
            // an IOException yields the IOException, and an exception with no inner one is
            // returned as is.
            while (ex.InnerException != null)
                ex = ex.InnerException;
            return ex;
        }

        static void EndApplication(Exception ex)
        {
            Logger.GetLogger().Fatal(ex);

            Environment.Exit(-1);
        }
    }
}
