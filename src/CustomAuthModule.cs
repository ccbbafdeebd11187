using System.Collections.Generic;
using Barebones.MasterServer;
using Barebones.Networking;
using Barebones.Utils;
using UnityEngine;

public class CustomAuthModule : AuthModule
{
    /// <summary>
    /// Here we handle login requests
    /// </summary>
    /// <param name="message"></param>
    protected override void HandleLogIn(IIncommingMessage message)
    {
        // If user already logged in
        if (message.Peer.HasExtension<IUserExtension>())
        {
            message.Respond("Already logged in", ResponseStatus.Failed);
            return;
        }

        var encryptedPayload = message.AsBytes();

        // Request peer's security extension
        var securityExtension = message.Peer.GetExtension<PeerSecurityExtension>();

        // Retrieves aes key from security extension
        // which was set in previous (Encryption request) request
        var aesKey = securityExtension.AesKey;

        // If key is missing
        if (aesKey == null)
        {
            message.Respond("Insecure request".ToBytes(), ResponseStatus.Failed);
            return;
        }

        // Decrypt payload using aes key
        var decryptedBytes = Msf.Security.DecryptAES(encryptedPayload, aesKey);

        // Deserialize decrypted bytes into a dictionary
        var credentials = new Dictionary<string, string>().FromBytes(decryptedBytes);
        var eloDb = Msf.Server.DbAccessors.GetAccessor<IEloDatabase>();
        var db = Msf.Server.DbAccessors.GetAccessor<IAuthDatabase>();

        IStatusDatabase statusDb = Msf.Server.DbAccessors.GetAccessor<IStatusDatabase>();
        // This method is invoked when account was found
        // or created (In case of guest or Oauth login)
        System.Action<IAccountData> finalizeLogin = (account) =>
        {
            // If account is null - respond with error
            if (account == null)
            {
                message.Respond("Invalid request", ResponseStatus.Failed);
                return;
            }

            statusDb.GetServerStatus((int status) =>
            {

                if (status == 1 && !account.IsAdmin)
                {
                    message.Respond("Server maintenancein progress, try again later.\nSorry for the inconvenience.", ResponseStatus.Unauthorized);
                    return;
                }
                // Add user extension to the peer
                var userExtension = message.Peer.AddExtension(CreateUserExtension(message.Peer));

                // Load profile data
                userExtension.Load(account);

                // Create info packet
                var infoPacket = userExtension.CreateInfoPacket();

                // Finalize the login
                FinalizeLogin(userExtension);

                message.Respond(infoPacket.ToBytes(), ResponseStatus.Success);
            });
        };

        // If credentials contains 'guest'
        if (credentials.ContainsKey("guest") && EnableGuestLogin)
        {
            var guestUsername = GenerateGuestUsername();
            
            var guestAccount = db.CreateAccountObject();
            guestAccount.Username = guestUsername;
            guestAccount.IsGuest = true;
            guestAccount.IsAdmin = false;
            finalizeLogin(guestAccount);
        }

        else if (credentials.ContainsKey("username") && EnableGuestLogin)
        {
            string username = credentials["username"];
            if (IsUserLoggedIn(username))
            {

                message.Respond("You are already logged in...".ToBytes(), ResponseStatus.Failed);
                return;
            }

            eloDb.CreateUserIfNotExist(username, () =>
            {
                eloDb.GetUserElo(username, (account) =>
                {
                    IAccountData userAccount = db.CreateAccountObject();
                    userAccount.Username = username;
                    userAccount.Properties = new Dictionary<string, string>()
                    {
                        { EloDbMySQL.ELO1,account.Elo1.ToString()},
                        { EloDbMySQL.ELO9, account.Elo9.ToString()},
                        { EloDbMySQL.ELO18, account.Elo18.ToString()},
                        { EloDbMySQL.TOTAL_GAMES, account.TotalGames.ToString()},
                        { EloDbMySQL.WON_GAMES, account.WonGames.ToString()}
                    };
                    userAccount.IsGuest = false;
                    userAccount.IsAdmin = account.IsAdmin;

                    finalizeLogin(userAccount);
                });

            });
        }

        else
        {
            message.Respond("Invalid request, no username", ResponseStatus.Failed);
            return;
        }
    }
}
