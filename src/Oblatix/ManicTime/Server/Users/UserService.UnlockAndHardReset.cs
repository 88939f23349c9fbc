/*
 * Updates stored user records through a shared sequence: start a profiler scope, load the one
 * record matching the caller's key, check it, get an updated record from that record's own method,
 * then save it. Unlocking and hard reset take a ManicTimeUser with a plain password, token and
 * cookie secret; the password is hashed and the other two are encrypted with KeyCipher before
 * being stored. Unlocking also needs the supplied lock secret to match the stored one after
 * decryption. Setting a mail error is limited to ManicTime users that still hold a lock secret.
 */
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users {
    public partial class UserService : IUserService {
        public async Task<ServerUser> UnlockUserAsync(IUserSource user, CancellationToken cancellationToken) {
            using IDisposable _ = Profiler.Task("UserService.UnlockUserAsync");

            // The cast throws InvalidCastException when the source is not a ManicTimeUser, before
            // any field is checked.
            var manicTimeUser = (ManicTimeUser)user;
            if ((string.IsNullOrEmpty(manicTimeUser.LockSecret)) || (string.IsNullOrEmpty(manicTimeUser.Password)) || (string.IsNullOrEmpty(manicTimeUser.Token)) || (string.IsNullOrEmpty(manicTimeUser.CookieSecret))) {
                throw new ArgumentException("UnlockUser arguments are missing.");
            }

            ServerUser[] serverUsers = await this._userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(manicTimeUser.UserType!, manicTimeUser.UserKey!), cancellationToken).ConfigureAwait(false);
            // SingleOrDefault gives null when nothing matches and throws when more than one record
            // shares the type and key.
            ServerUser? serverUser = serverUsers.SingleOrDefault();
            // A missing record, a record with no lock secret, or a lock secret that differs after
            // decryption all return null rather than throwing, and nothing is saved.
            if (serverUser?.LockSecret == null || KeyCipher.DecryptText(serverUser.LockSecret) != manicTimeUser.LockSecret) {
                return null;
            }

            string passwordHash = this._passwordHasher.HashPassword(manicTimeUser.Password);
            serverUser = serverUser.Unlock(passwordHash!, KeyCipher.EncryptText(manicTimeUser.Token)!, KeyCipher.EncryptText(manicTimeUser.CookieSecret)!);
            await this._userDatabase.SaveAsync(serverUser, cancellationToken).ConfigureAwait(false);

            return serverUser;
        }

        public async Task<ServerUser> ResetPasswordHardAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken) {
            using IDisposable _ = Profiler.Task("UserService.ResetPasswordHardAsync");

            // Unlike unlocking, no lock secret is needed here, so a hard reset only requires the
            // user record to exist.
            if (string.IsNullOrEmpty(manicTimeUser.Password) || string.IsNullOrEmpty(manicTimeUser.Token) || string.IsNullOrEmpty(manicTimeUser.CookieSecret)) {
                throw new ArgumentException("ResetPasswordHard arguments are missing.");
            }

            ServerUser[] serverUsers = await this._userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(manicTimeUser.UserType!, manicTimeUser.UserKey!), cancellationToken).ConfigureAwait(false);
            ServerUser? serverUser = serverUsers.SingleOrDefault();
            if (serverUser == null) {
                return null;
            }

            string passwordHash = this._passwordHasher.HashPassword(manicTimeUser.Password);
            serverUser = serverUser.ResetPasswordHard(passwordHash!, KeyCipher.EncryptText(manicTimeUser.Token)!, KeyCipher.EncryptText(manicTimeUser.CookieSecret)!);
            await this._userDatabase.SaveAsync(serverUser, cancellationToken).ConfigureAwait(false);

            return serverUser;
        }

        public async Task SetMailErrorAsync(int userId, string? mailError, CancellationToken cancellationToken) {
            using IDisposable _ = Profiler.Task("UserService.SetMailErrorAsync");

            ServerUser[] serverUsers = await this._userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds(userId), cancellationToken).ConfigureAwait(false);
            ServerUser? serverUser = serverUsers.SingleOrDefault();
            if (serverUser == null) {
                throw new ArgumentException($"User with id {userId} could not be found.");
            }

            // Only ManicTime users with a lock secret get a mail error; other records fail with
            // InvalidOperationException and are not saved.
            if (serverUser.UserType != "ManicTime") {
                throw new InvalidOperationException("Invalid user type");
            }
            if (string.IsNullOrEmpty(serverUser.LockSecret)) {
                throw new InvalidOperationException("Invalid user active status.");
            }

            // A null mailError is passed through unchanged to the record's SetMailError method.
            serverUser = serverUser.SetMailError(mailError);
            await this._userDatabase.SaveAsync(serverUser, cancellationToken).ConfigureAwait(false);
        }
    }
}
