/*
 * Answers a ListPrintersCommand with the names of the installed printers, sent to the requester
 * inside a CommandFinished. The actor then stops itself, so each instance serves a single request.
 */
using System.Drawing.Printing;
using Akka.Actor;
using TalneRia.Client.Actors;
using static TalneRia.Client.Actors.ActorMessages.CommandSupervisorMessages;
using TalneRia.Client.Commands;

namespace TalneRia.Client.CommandActors.DriverlessActors
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class ListPrintersActor : ReceiveActor, ICommandActor<ListPrintersCommand>
    {
        public ListPrintersActor()
        {
            Receive<ListPrintersCommand>(Handle);
        }

        public static readonly PrinterSettings.StringCollection INSTALLED_PRINTERS = PrinterSettings.InstalledPrinters;

        private void Handle(ListPrintersCommand command)
        {
			// Copies the collection into the array that ListPrintersResult takes. With no printers
			// installed, the result holds an empty array.
			string[] printers = new string[INSTALLED_PRINTERS.Count];
			for (int i = 0; i < INSTALLED_PRINTERS.Count; i++)
			{
				printers[i] = INSTALLED_PRINTERS[i];
			}

			Sender.Tell(
				new CommandFinished(
					command.MessageId,
					new ListPrintersResult(printers)
				)
			);

            Context.Stop(Self);
        }
    }
}
