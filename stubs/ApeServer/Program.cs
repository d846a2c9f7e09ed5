// Console of the APE server stand-in: hosts ApeServer and turns typed commands into what APE would push.
using System;
using System.Linq;
using PelroVia.MilestoneAPE.Client.Contracts.Data;

namespace ApeServer
{
    public static class Program
    {
        private const string Help = @"Commands:
  event <lac> <gid> <did> <door> <messageNo> [personId]   an event message
  lacstatus <lac> <flag>                                  a LAC status telegram, flag D: offline
  entrancestatus <lac> <codes>                            door codes of RCP 1..8 (A B O S T Z, - none)
  viv <personId> <enter|exit> <timeoutMs> <entrance name> a video verification request
  vivcancel <clientId>                                    its cancel
  person <id> <firstname|lastname|company> <value>        a change of a person's data
  unregister                                              unregisters every Milestone client
  ping                                                    pings every Milestone client
  quit";

        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: ApeServer.exe <address> <port> <site file>");
                return 2;
            }

            using (var server = new ApeServer(args[0], int.Parse(args[1]), args[2], Console.Out))
            {
                Console.WriteLine($"APE stand-in listening at net.tcp://{args[0]}:{args[1]}/PelroVia/MilestoneAPE/");
                Console.WriteLine(Help);

                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    string[] a = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (a.Length == 0)
                    {
                        continue;
                    }

                    try
                    {
                        int[] n = a.Skip(1).Select(e => int.TryParse(e, out int i) ? i : 0).ToArray();
                        switch (a[0])
                        {
                            case "event":
                                server.PushEvent(n[0], n[1], n[2], n[3], n[4], n.Length > 5 ? n[5] : -1);
                                break;
                            case "lacstatus":
                                server.PushLacStatus(n[0], a[2][0]);
                                break;
                            case "entrancestatus":
                                server.PushEntranceStatus(n[0], a[2]);
                                break;
                            case "viv":
                                var direction = a[2] == "exit" ? ViVAccessDirection.Exit : ViVAccessDirection.Enter;
                                int clientId = server.PushVideoVerificationRequest(n[0], direction, n[2], string.Join(" ", a.Skip(4)));
                                Console.WriteLine($"Video verification request {clientId} sent");
                                break;
                            case "vivcancel":
                                server.PushVideoVerificationCancel(n[0]);
                                break;
                            case "person":
                                server.ChangePerson(n[0], a[2], string.Join(" ", a.Skip(3)));
                                break;
                            case "unregister":
                                server.UnregisterClients();
                                break;
                            case "ping":
                                server.Ping();
                                break;
                            default:
                                Console.WriteLine(Help);
                                break;
                        }
                    }
                    catch (Exception ex) when (ex is IndexOutOfRangeException || ex is ArgumentException)
                    {
                        Console.WriteLine($"{ex.Message}\n{Help}");
                    }
                }
            }

            return 0;
        }
    }
}
