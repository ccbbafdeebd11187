/*
 * Server-side friends system built on the auth module and a friends database accessor. Initialize
 * registers one handler per operation code; most handlers deserialize a packet, confirm through
 * RefuseUnlessSentBy that the sending peer is the user named in it, run chained asynchronous
 * database callbacks, answer the requester, and push a message to the other user's peer if that
 * user is logged in. Presence lives in the auth module's logged-in users: this module sets each
 * user's Status on login, logout and explicit status changes, then broadcasts it to friends
 * through NotifyAllFriendsStatus. Challenges and party invites are relayed between peers without
 * touching the database, and an accepted challenge is passed to the matchmaker. Handlers assume
 * authModule and Database are set once Initialize has run.
 */
using Barebones.MasterServer;
using Barebones.Networking;
using System.Collections.Generic;
using UnityEngine;
using Barebones.Logging;

public class FriendsModule : ServerModuleBehaviour
{
    /// <summary>
    /// Set in the Inspector or found in the scene during Awake; handlers read logged-in users,
    /// their Status and their peers from it.
    /// </summary>
    public AuthModule authModule;
    /// <summary>
    /// Used only by HandleChallengeAccept, to start a match for the two challenge participants.
    /// </summary>
    public CustomMatchmaker customMatchmaker;

    /// <summary>
    /// Fetched in Initialize from the registered accessors; if none is registered it stays null and
    /// that is only logged.
    /// </summary>
    private IFriendsDatabase Database;

    /// <summary>
    /// Inclusive cap: a friend count equal to maxFriends already blocks sending or accepting, e.g.
    /// 50 friends with the default 50 is refused.
    /// </summary>
    public int maxFriends = 50;
    /// <summary>
    /// Applied separately to requests a user has sent and requests a user has received.
    /// </summary>
    public int maxRequests = 50;

    public LogLevel LogLevel = LogLevel.Info;

    public BmLogger Logger = Msf.Create.Logger(typeof(FriendsModule).Name);

    void Awake()
    {
        // Optional dependencies let the module start without them; because of ??, a reference
        // assigned in the Inspector wins over the scene lookup.
        AddOptionalDependency<AuthModule>();
        authModule = authModule ?? FindObjectOfType<AuthModule>();

        AddOptionalDependency<CustomMatchmaker>();
        customMatchmaker = customMatchmaker ?? FindObjectOfType<CustomMatchmaker>();
    }

    public override void Initialize(IServer server)
    {
        base.Initialize(server);

        Database = Msf.Server.DbAccessors.GetAccessor<IFriendsDatabase>();

        if (Database == null)
            Logger.Error("Friends database implementation was not found");

        // Presence depends on these events: login sets Online, or InGame for guests, logout sets
        // Offline, and friends are notified each time.
        if (authModule != null)
        {
            authModule.LoggedIn += OnUserLoggedIn;
            authModule.LoggedOut += OnUserLoggedOut;
        }

        server.SetHandler(MsgOperationCode.FRIENDS_CHANGE_STATUS, OnUserStatusChanged);

        server.SetHandler(MsgOperationCode.FRIENDS_REQUEST_LIST, OnUserFriendsRequested);

        server.SetHandler(MsgOperationCode.FRIENDS_REQUEST_INVITES, OnUserFriendRequestsRequested);

        server.SetHandler(MsgOperationCode.FRIENDS_SEND_REQUEST, HandleSendFriendRequest);
        server.SetHandler(MsgOperationCode.FRIENDS_ACCEPT_REQUEST, HandlAcceptFriendRequest);
        server.SetHandler(MsgOperationCode.FRIENDS_DECLINE_REQUEST, HandlDeclineFriendRequest);

        server.SetHandler(MsgOperationCode.FRIENDS_REMOVE, HandleRemoveFriend);

        server.SetHandler(MsgOperationCode.FRIENDS_CHALLENGE, HandleChallengeFriend);
        server.SetHandler(MsgOperationCode.FRIENDS_CHALLENGE_ACCEPT, HandleChallengeAccept);
        server.SetHandler(MsgOperationCode.FRIENDS_CHALLENGE_DECLINE, HandleChallengeDecline);
        server.SetHandler(MsgOperationCode.FRIENDS_CHALLENGE_CANCEL, HandleChallengeCanceled);

        server.SetHandler(MsgOperationCode.FRIENDS_PARTY_INVITE, HandleInviteFriend);

        server.SetHandler(MsgOperationCode.FRIENDS_REQUEST_ONLINE_USERS, HandleRequestOnlineUsers);

    }

    /// <summary>
    /// The body is the requester's username; it is left out of the result, and so is every user
    /// whose status is not Online, which also drops InGame users.
    /// </summary>
    private void HandleRequestOnlineUsers(IIncommingMessage message)
    {
        string username = message.AsString();

        var users = new List<UserPacket>();
        foreach (var user in authModule.LoggedInUsers)
        {
            // Only the request string is lowercased, so a request 'Bob' skips the entry keyed
            // 'bob' but not one keyed 'Bob'.
            if (user.Value.Status != FriendStatus.Online || username.ToLower() == user.Key)
                continue;

            users.Add(new UserPacket() { Username = user.Value.Username, Status = user.Value.Status });
        }

        message.Respond(users.ToBytes(), ResponseStatus.Success);

    }

    /// <summary>
    /// Friend1 is the request's sender and Friend2 its recipient, so only the recipient can
    /// decline, which is why the check uses Friend2.
    /// </summary>
    private void HandlDeclineFriendRequest(IIncommingMessage message)
    {
        var packet = message.Deserialize(new FriendsPacket());
        if (packet == null || string.IsNullOrEmpty(packet.Friend1) || string.IsNullOrEmpty(packet.Friend2))
        {
            Logger.Error("packet or friend/s are NULL or empty");
            message.Respond(ResponseStatus.Error);
            return;
        }
        if (RefuseUnlessSentBy(message, packet.Friend2))
            return;
        // Failed from RemoveRequest means no matching pending request between the two users.
        Database.RemoveRequest(packet.Friend1, packet.Friend2, (status) =>
        {
            if (status == ResponseStatus.Error)
            {
                message.Respond("Something went wrong, can't decline request", ResponseStatus.Error);
                return;
            }
            else if (status == ResponseStatus.Failed)
            {
                message.Respond("Friend reques does not exist!", ResponseStatus.Failed);
                return;
            }
            else if (status == ResponseStatus.Success)
            {
                message.Respond(ResponseStatus.Success);
                return;
            }
        });
    }

    /// <summary>
    /// Checks both users' friend counts before AddFriends; each lookup runs inside the previous
    /// callback, so the first failing check answers and ends the chain.
    /// </summary>
    private void HandlAcceptFriendRequest(IIncommingMessage message)
    {
        var packet = message.Deserialize(new FriendsPacket());
        if (packet == null || string.IsNullOrEmpty(packet.Friend1) || string.IsNullOrEmpty(packet.Friend2))
        {
            Logger.Error("packet or friend/s are NULL or empty");
            message.Respond(ResponseStatus.Error);
            return;
        }
        // As with decline, only the recipient of the request (Friend2) may accept it.
        if (RefuseUnlessSentBy(message, packet.Friend2))
            return;

        // zisti ci aspon jeden nemoze nahodou prijat dalsich friendov

        Database.GetCountFriends(packet.Friend2, (countFriends) =>
        {
            // -1 is the database's error signal for a count, distinct from a real count of zero.
            if (countFriends == -1)
            {
                Logger.Error("Friends count error, count is -1");
                message.Respond("Something went wrong, try again later", ResponseStatus.Error);
                return;
            }
            else if (countFriends >= maxFriends)
            {
                Logger.Info("You can't accept friend request, because you reached maximum added friends USER - " + packet.Friend2);
                message.Respond("You can't accept friend request, because you reached maximum added friends", ResponseStatus.Failed);
                return;
            }


            // Second check, for the user who sent the request; both sides must stay under
            // maxFriends.
            Database.GetCountFriends(packet.Friend1, (otherCountFriends) =>
            {
                if (otherCountFriends == -1)
                {
                    Logger.Error("Friends count error, count is -1");
                    message.Respond("Something went wrong, try again later", ResponseStatus.Error);
                    return;
                }
                else if (otherCountFriends >= maxFriends)
                {
                    Logger.Info("You can't accept friend request, because user reached maximum added friends USER - " + packet.Friend2);
                    message.Respond("You can't accept friend request, because user reached maximum added friends", ResponseStatus.Failed);
                    return;
                }


                Database.AddFriends(packet.Friend1, packet.Friend2, (status) =>
                {
                    if (status == ResponseStatus.Error)
                    {
                        message.Respond("Something went wrong, can't add friend", ResponseStatus.Error);
                        return;
                    }
                    else if (status == ResponseStatus.Failed)
                    {
                        // Failed from AddFriends means the pair is already stored as friends.
                        message.Respond("You are already friends!", ResponseStatus.Failed);
                        return;
                    }
                    else if (status == ResponseStatus.Success)
                    {
                        // One UserPacket is reused: it first carries Friend1's name and status for
                        // Friend2, then is overwritten with Friend2's for Friend1; each message is
                        // created before its fields change, so each side receives the other's
                        // data.
                        var friendPacket = new UserPacket();
                        IMessage response;
                        // Each side gets FRIENDS_REQUEST_ACCEPTED only if logged in, and the
                        // status sent is live from the auth module, or Offline if the other side
                        // is not logged in.
                        if (authModule.IsUserLoggedIn(packet.Friend2))
                        {
                            friendPacket.Username = packet.Friend1;
                            if (authModule.IsUserLoggedIn(packet.Friend1))
                                friendPacket.Status = authModule.GetLoggedInUser(packet.Friend1).Status;
                            else
                                friendPacket.Status = FriendStatus.Offline;

                            response = Msf.Create.Message(MsgOperationCode.FRIENDS_REQUEST_ACCEPTED, friendPacket);
                            authModule.GetLoggedInUser(packet.Friend2).Peer.SendMessage(response, DeliveryMethod.ReliableSequenced);
                        }
                        if (authModule.IsUserLoggedIn(packet.Friend1))
                        {
                            friendPacket.Username = packet.Friend2;
                            if (authModule.IsUserLoggedIn(packet.Friend2))
                                friendPacket.Status = authModule.GetLoggedInUser(packet.Friend2).Status;
                            else
                                friendPacket.Status = FriendStatus.Offline;

                            response = Msf.Create.Message(MsgOperationCode.FRIENDS_REQUEST_ACCEPTED, friendPacket);
                            authModule.GetLoggedInUser(packet.Friend1).Peer.SendMessage(response, DeliveryMethod.ReliableSequenced);
                        }
                        // The accepting requester gets Success after the pushes, including its own
                        // FRIENDS_REQUEST_ACCEPTED message.
                        message.Respond(ResponseStatus.Success);
                    }
                });
            });
        });
    }

    /// <summary>
    /// Runs four steps in order: the sender's sent-request count, the target's received-request
    /// count, the sender's friend count, then the insert. Each limit is inclusive, e.g. with
    /// maxRequests 50 a sender with 50 pending requests is refused.
    /// </summary>
    private void HandleSendFriendRequest(IIncommingMessage message)
    {
        var packet = message.Deserialize(new FriendsPacket());
        if (packet == null || string.IsNullOrEmpty(packet.Friend1) || string.IsNullOrEmpty(packet.Friend2))
        {
            Logger.Error("packet or friend/s are NULL or empty");
            message.Respond(ResponseStatus.Error);
            return;
        }
        // Only the user named as Friend1 may send, so the sender cannot be spoofed through the
        // packet.
        if (RefuseUnlessSentBy(message, packet.Friend1))
            return;

        // 1. zisti ci aspon jeden je nepresahol pocet pozvani ako FROM

        Database.GetCountRequestsFrom(packet.Friend1, (countFrom) =>
        {
            // -1 signals a database error; a real count is never negative.
            if (countFrom == -1)
            {
                Logger.Error("Requests from error, count is -1");
                message.Respond("Something went wrong, try again later", ResponseStatus.Error);
                return;
            }
            else if (countFrom >= maxRequests)
            {
                Logger.Info("You can't send friend request, because you reached maximum sent friend requests USER - " + packet.Friend1);
                message.Respond("You can't send friend request, because you reached maximum sent friend requests", ResponseStatus.Failed);
                return;
            }

            // 1. zisti ci aspon jeden je nepresahol pocet pozvani ako TO 

            Database.GetCountRequestsTo(packet.Friend2, (countTo) =>
            {
                if (countTo == -1)
                {
                    Logger.Error("Requests to error, count is -1");
                    message.Respond("Something went wrong, try again later", ResponseStatus.Error);
                    return;
                }
                else if (countTo >= maxRequests)
                {
                    Logger.Info("User can't receive request, because he reached maximum received friend requests USER - " + packet.Friend2);
                    message.Respond("User can't receive request, because he reached maximum received friend requests", ResponseStatus.Failed);
                    return;
                }

                Database.GetCountFriends(packet.Friend1, (countFriends) =>
                {
                    if (countFriends == -1)
                    {
                        Logger.Error("Friends count error, count is -1");
                        message.Respond("Something went wrong, try again later", ResponseStatus.Error);
                        return;
                    }
                    else if (countFriends >= maxFriends)
                    {
                        Logger.Info("You can't send friend request, because you reached maximum added friends USER - " + packet.Friend2);
                        message.Respond("You can't send friend request, because you reached maximum added friends", ResponseStatus.Failed);
                        return;
                    }

                    Database.AddFriendRequest(packet.Friend1, packet.Friend2, (status) =>
                       {
                           if (status == ResponseStatus.Error)
                           {
                               message.Respond("Something went wrong, can't send friend request", ResponseStatus.Error);
                               return;
                           }
                           else if (status == ResponseStatus.Failed)
                           {
                               message.Respond("You already sent friend request or you are already friends!", ResponseStatus.Failed);
                               return;
                           }
                           else if (status == ResponseStatus.Invalid)
                           {
                               // Invalid from the database is mapped to a Failed response, so
                               // clients see one failure status for both duplicate and
                               // unknown-user cases.
                               message.Respond("This user does not exist or has never played this game!", ResponseStatus.Failed);
                               return;
                           }
                           else if (status == ResponseStatus.Success)
                           {
                               if (authModule.IsUserLoggedIn(packet.Friend2))
                               {
                                   // The recipient receives only the sender's name as a plain
                                   // string body, not the whole packet.
                                   var response = Msf.Create.Message(MsgOperationCode.FRIENDS_SEND_REQUEST, packet.Friend1);
                                   authModule.GetLoggedInUser(packet.Friend2).Peer.SendMessage(response, DeliveryMethod.ReliableSequenced);
                               }
                               message.Respond(ResponseStatus.Success);
                           }
                       });
                });
            });
        });
    }

    /// <summary>
    /// Forwards the whole invite packet to UserTo without checking friendship or storing it, so an
    /// invite to an offline user fails at once.
    /// </summary>
    private void HandleInviteFriend(IIncommingMessage message)
    {
        LobbyInvitePacket packet = message.Deserialize(new LobbyInvitePacket());

        if (RefuseUnlessSentBy(message, packet.UserFrom))
            return;
        if (authModule.IsUserLoggedIn(packet.UserTo))
        {
            var response = Msf.Create.Message(MsgOperationCode.FRIENDS_PARTY_INVITE, packet);
            authModule.GetLoggedInUser(packet.UserTo).Peer.SendMessage(response, DeliveryMethod.ReliableSequenced);
            message.Respond(ResponseStatus.Success);
        }
        else
        {
            message.Respond("User is not logged in", ResponseStatus.Failed);
            return;
        }

    }

    private void HandleChallengeFriend(IIncommingMessage message)
    {
        ChallengePacket packet = message.Deserialize(new ChallengePacket());

        // The challenger must be UserFrom; the target gets the full packet, including anything
        // else it carries.
        if (RefuseUnlessSentBy(message, packet.UserFrom))
            return;
        if (authModule.IsUserLoggedIn(packet.UserTo))
        {
            // poslem packet a informaciu klientovi koho chce pozvat, ten si otvori okno a caka
            // ak prijme posle mi to late v momente ked prijmem confirmation tak oznacim ze obaja dvaja chcu hrat
            // ak to nestihne, za vypne sa cakavanie resp sa zavri okno
            var response = Msf.Create.Message(MsgOperationCode.FRIENDS_CHALLENGE, packet);
            authModule.GetLoggedInUser(packet.UserTo).Peer.SendMessage(response, DeliveryMethod.ReliableSequenced);
            message.Respond(ResponseStatus.Success);
        }
        else
        {
            message.Respond("User is not logged in", ResponseStatus.Failed);
            return;
        }
    }

    /// <summary>
    /// Answers Success whether or not the target is online; only the push to the target depends on
    /// it.
    /// </summary>
    private void HandleChallengeCanceled(IIncommingMessage message)
    {
        ChallengePacket packet = message.Deserialize(new ChallengePacket());

        if (packet == null)
        {
            Logger.Error("Packet is null");
            message.Respond("Can't cancel challenge, because packet is invalid", ResponseStatus.Error);
            return;
        }

        if (RefuseUnlessSentBy(message, packet.UserFrom))
            return;
        if (authModule.IsUserLoggedIn(packet.UserTo))
        {
            var response = Msf.Create.Message(MsgOperationCode.FRIENDS_CHALLENGE_CANCEL, packet);
            authModule.GetLoggedInUser(packet.UserTo).Peer.SendMessage(response, DeliveryMethod.ReliableSequenced);
        }
        message.Respond(ResponseStatus.Success);
    }

    private void HandleChallengeAccept(IIncommingMessage message)
    {
        ChallengePacket packet = message.Deserialize(new ChallengePacket());

        if (packet == null)
        {
            Logger.Error("Packet is null");
            message.Respond("Can't cancel challenge, because packet is invalid", ResponseStatus.Error);
            return;
        }

        // The accepting user is UserTo, so the sender check uses UserTo, and the notice to
        // UserFrom carries only the accepter's name.
        if (RefuseUnlessSentBy(message, packet.UserTo))
            return;
        // Both users are logged in past this point: UserTo passed the sender check and UserFrom is
        // checked here, so both GetLoggedInUser calls below return a user for StartChallenge.
        if (authModule.IsUserLoggedIn(packet.UserFrom))
        {
            var response = Msf.Create.Message(MsgOperationCode.FRIENDS_CHALLENGE_ACCEPT, packet.UserTo);
            authModule.GetLoggedInUser(packet.UserFrom).Peer.SendMessage(response, DeliveryMethod.ReliableSequenced);

            // vytvorim zapas/challenge v matchmakerovy a do tymu im napocham tych 2 playerov

            customMatchmaker.StartChallenge(packet, authModule.GetLoggedInUser(packet.UserFrom), authModule.GetLoggedInUser(packet.UserTo));

            message.Respond(ResponseStatus.Success);
        }
        else
        {
            message.Respond("Your opponent is not logged in", ResponseStatus.Failed);
            return;
        }
    }

    private void HandleChallengeDecline(IIncommingMessage message)
    {
        ChallengePacket packet = message.Deserialize(new ChallengePacket());

        if (packet == null)
        {
            Logger.Error("Packet is null");
            message.Respond("Can't cancel challenge, because packet is invalid", ResponseStatus.Error);
            return;
        }

        // Mirrors HandleChallengeAccept without starting a match; only the challenged user
        // (UserTo) can decline.
        if (RefuseUnlessSentBy(message, packet.UserTo))
            return;
        if (authModule.IsUserLoggedIn(packet.UserFrom))
        {
            var response = Msf.Create.Message(MsgOperationCode.FRIENDS_CHALLENGE_DECLINE, packet.UserTo);
            authModule.GetLoggedInUser(packet.UserFrom).Peer.SendMessage(response, DeliveryMethod.ReliableSequenced);
            message.Respond(ResponseStatus.Success);
        }
        else
        {
            message.Respond("Your opponent is not logged in", ResponseStatus.Failed);
            return;
        }
    }

    private void HandleRemoveFriend(IIncommingMessage message)
    {
        var packet = message.Deserialize(new FriendsPacket());
        if (packet == null || string.IsNullOrEmpty(packet.Friend1) || string.IsNullOrEmpty(packet.Friend2))
        {
            Logger.Error("packet or friend/s are NULL or empty");
            message.Respond(ResponseStatus.Error);
            return;
        }
        // The sender must be Friend1, so either side of a friendship can remove it by putting
        // their own name first.
        if (RefuseUnlessSentBy(message, packet.Friend1))
            return;
        Database.RemoveFriends(packet.Friend1, packet.Friend2, (status) =>
        {
            if (status == ResponseStatus.Error)
            {
                message.Respond("Something went wrong, can't remove friend", ResponseStatus.Error);
                return;
            }
            else if (status == ResponseStatus.Failed)
            {
                message.Respond("You are not friends", ResponseStatus.Error);
                return;
            }
            else if (status == ResponseStatus.Success)
            {
                message.Respond(ResponseStatus.Success);
            }


            // Error and Failed return above, so the removed friend is told only when the status is
            // not one of those, and the message carries the remover's name.
            if (authModule.IsUserLoggedIn(packet.Friend2))
            {
                var response = Msf.Create.Message(MsgOperationCode.FRIENDS_REMOVE, packet.Friend1);
                authModule.GetLoggedInUser(packet.Friend2).Peer.SendMessage(response, DeliveryMethod.ReliableSequenced);
            }
        });
    }

    /// <summary>
    /// Handle when user requests his friend requests
    /// </summary>
    /// <param name="message"></param>
    private void OnUserFriendRequestsRequested(IIncommingMessage message)
    {
        string user = message.AsString();

        // The body is a bare username and must match the sender, so a client can list only its own
        // pending requests.
        if (RefuseUnlessSentBy(message, user))
            return;
        Database.GetFriendRequests(user, (requests) =>
        {
            if (requests == null)
            {
                Logger.Error("Friends response list is NULL");
                message.Respond(ResponseStatus.Failed);
                return;
            }

            // Each returned entry is copied into a new List<string> so it can be serialized with
            // ToBytes.
            var friends = new List<string>();

            foreach (var friend in requests)
            {
                friends.Add(friend);
            }

            message.Respond(friends.ToBytes(), ResponseStatus.Success);

        });


    }

    /// <summary>
    /// Handle when user requests his friend list
    /// </summary>
    /// <param name="message"></param>
    private void OnUserFriendsRequested(IIncommingMessage message)
    {
        string user = message.AsString();

        // Like the request list, a user can fetch only their own friends.
        if (RefuseUnlessSentBy(message, user))
            return;
        Database.GetFriends(user, (friends) =>
        {
            if (friends == null)
            {
                Logger.Error("Friends response list is NULL");
                message.Respond(ResponseStatus.Failed);
                return;
            }

            var users = new List<UserPacket>();

            foreach (var friend in friends)
            {
                // Status comes from the live login table, not the database, so friends who are not
                // logged in show Offline.
                users.Add(new UserPacket() { Username = friend, Status = (!authModule.IsUserLoggedIn(friend)) ? FriendStatus.Offline : authModule.GetLoggedInUser(friend).Status });
            }

            message.Respond(users.ToBytes(), ResponseStatus.Success);

        });


    }

    private void OnUserStatusChanged(IIncommingMessage message)
    {
        var packet = message.Deserialize(new UserPacket());

        if (RefuseUnlessSentBy(message, packet.Username))
            return;
        // Status is set in memory before the friend lookup, so the change holds even if that
        // lookup returns null and the client gets Failed.
        authModule.GetLoggedInUser(packet.Username).Status = packet.Status;

        Database.GetFriends(packet.Username, friends =>
        {
            if (friends == null)
            {
                message.Respond("Error while getting your friends!", ResponseStatus.Failed);
                Logger.Error("Friends response list is NULL");
                return;
            }

            NotifyAllFriendsStatus(packet.Username, friends, packet.Status);

            message.Respond(ResponseStatus.Success);
        });

    }

    /// <summary>
    /// Called when user is logged out, by kicking or dissconnecting
    /// </summary>
    /// <param name="account"></param>
    private void OnUserLoggedOut(IUserExtension account)
    {
        Logger.Info("User logged out " + account.Username);
        // Set first, so the user is Offline even when the friend lookup returns null and no one is
        // notified.
        account.Status = FriendStatus.Offline;
        Database.GetFriends(account.Username, friends =>
        {
            if (friends == null)
            {
                Logger.Error("Friends response list is NULL");
                return;
            }

            NotifyAllFriendsStatus(account.Username, friends, FriendStatus.Offline);
        });


    }

    private void OnUserLoggedIn(IUserExtension account)
    {
        account.Status = FriendStatus.Online;

        // Guests start as InGame instead of Online, which also keeps them out of
        // HandleRequestOnlineUsers results.
        if (account.AccountData.IsGuest)
        {
            account.Status = FriendStatus.InGame;
        }

        Database.GetFriends(account.Username, friends =>
        {
            if (friends == null)
            {
                Logger.Error("Friends response list is NULL");
                return;
            }

            NotifyAllFriendsStatus(account.Username, friends, account.Status);
        });
    }

    /// <summary>
    /// Answers Unauthorized and returns true unless the message comes from the peer logged in as this user
    /// </summary>
    private bool RefuseUnlessSentBy(IIncommingMessage message, string username)
    {
        // Identity comes from the IUserExtension attached to the peer; a peer without one is
        // always refused.
        var user = message.Peer.GetExtension<IUserExtension>();
        if (user != null && user.Username == username)
            return false;
        message.Respond("You are not logged in as " + username, ResponseStatus.Unauthorized);
        return true;
    }

    /// <summary>
    /// Friends who are not logged in are skipped; they receive the user's current status from
    /// OnUserFriendsRequested the next time they request their list.
    /// </summary>
    private void NotifyAllFriendsStatus(string user, List<string> friends, FriendStatus status)
    {
        Logger.Info($"Notifying friends of user '{user}', count: {friends.Count}, status: {status}");

        foreach (var friend in friends)
        {
            // Check if they are online and send them status
            if (authModule.IsUserLoggedIn(friend))
            {
                // A fresh packet is built per logged-in friend with the changing user's name and
                // the given status.
                var friendPacket = new UserPacket()
                {
                    Username = user,
                    Status = status
                };

                var response = Msf.Create.Message(MsgOperationCode.FRIENDS_CHANGE_STATUS, friendPacket);

                authModule.GetLoggedInUser(friend).Peer.SendMessage(response, DeliveryMethod.ReliableSequenced);
            }
        }
    }
}

/// <summary>
/// Friend1 and Friend2 are written and read as strings in the same order; swapping either side
/// would swap the two users on the wire.
/// </summary>
public class FriendsPacket : SerializablePacket
{
    public string Friend1;
    public string Friend2;

    public override void FromBinaryReader(Barebones.Networking.EndianBinaryReader reader)
    {
        Friend1 =reader.ReadString();
        Friend2 = reader.ReadString();
    }

    public override void ToBinaryWriter(Barebones.Networking.EndianBinaryWriter writer)
    {
        writer.Write(Friend1);
        writer.Write(Friend2);
    }
}
/// <summary>
/// Field order is UserFrom, UserTo, LobbyID as a 32-bit int, then LobbyName, and both ends must
/// keep it.
/// </summary>
public class LobbyInvitePacket : SerializablePacket
{
    public string UserFrom;
    public string UserTo;
    public int LobbyID;
    public string LobbyName;

    public override void FromBinaryReader(Barebones.Networking.EndianBinaryReader reader)
    {
        UserFrom = reader.ReadString();
        UserTo = reader.ReadString();
        LobbyID = reader.ReadInt32();
        LobbyName = reader.ReadString();

    }

    public override void ToBinaryWriter(Barebones.Networking.EndianBinaryWriter writer)
    {
        writer.Write(UserFrom);
        writer.Write(UserTo);
        writer.Write(LobbyID);
        writer.Write(LobbyName);
    }
}
