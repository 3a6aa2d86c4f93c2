/*
 * Shared base for WinWeigh command actors: it is tagged as the winweigh device driver, gets timers
 * from Akka, and has a ten-second command expiry with a driver reply timeout one second longer,
 * eleven seconds.
 */
using System;
using Akka.Actor;
using TalneRia.Client.Actors;
using static TalneRia.Client.Actors.ActorMessages.CommandSupervisorMessages;
using TalneRia.Client.Commands;

namespace TalneRia.Client.CommandActors.WinWeigh.CommandActors.Bases
{
    [DeviceDriver("winweigh")]
    public abstract class WinWeighActorBase<T> : ReceiveActor, ICommandActor<T>, IWithTimers where T : CommandBase
    {
        public ITimerScheduler Timers { get; set; }

        protected virtual TimeSpan CommandExpiry => TimeSpan.FromSeconds(10);
        protected virtual TimeSpan DriverReplyTimeout => CommandExpiry + TimeSpan.FromSeconds(1);

        protected DateTime ExpiryFromNow() => DateTime.UtcNow + CommandExpiry;
    }
}
