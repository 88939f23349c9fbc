/*
 * Two user-maintenance operations over the user database. The first finds Windows-type users whose
 * usernames collide when case is ignored, and renames all but one user in each group with an
 * "_old" suffix. The second checks a password reset secret against the stored encrypted one, then
 * saves a new password hash and an encrypted token and cookie secret. Both run inside a profiler
 * scope.
 */
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
   public async Task RenameDuplicateUsernames(CancellationToken cancellationToken)
   {
      using var _ = Profiler.Task();

      // The grouping ignores case, so "Bob" and "bob" fall in the same group; only groups with
      // more than one user are kept.
      var windowsUsers = (await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false))
         .Where(a => a.UserType == "Windows")
         .GroupBy(a => a.Username, StringComparer.OrdinalIgnoreCase)
         .ToDictionary(a => a.Key, a => a.ToArray())
         .Where(a => a.Value.Length > 1);

      foreach (var (username, users) in windowsUsers)
      {
         ServerUser? windowsUser = _globalAppSettings.GetSnapshot().AuthenticationType() == "Windows" ? _windowsUserFinder.Find(username) : null;
         // The matching-key user is kept only when authentication is Windows and the finder
         // resolves the name; otherwise the first user in the group keeps its name.
         var activeUser = windowsUser != null ? users.SingleOrDefault(a => a.UserKey == windowsUser.UserKey) ?? users[0] : users[0];

         var c = 0;
         foreach (var user in users.Where(a => a != activeUser))
         {
            // Example: with three duplicates "bob", the two renamed become "bob_old" and
            // "bob_old1".
            var newUsername = user.Username + "_old" + (c == 0 ? "" : c);
            await _userDatabase.SaveAsync(user.Update(newUsername, user.DisplayName, user.UserKey, null), cancellationToken).ConfigureAwait(false);
            ApplicationLog.WriteInfo("User with id " + user.UserId + " renamed from " + user.Username + " to " + newUsername + ".");
            c++;
         }
      }
   }

   public async Task<ServerUser?> ResetPasswordAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken)
   {
      using var _ = Profiler.Task();

      // The reset needs all four values, so any missing one throws instead of returning null.
      if (string.IsNullOrEmpty(manicTimeUser.PasswordResetSecret) || string.IsNullOrEmpty(manicTimeUser.Password) || string.IsNullOrEmpty(manicTimeUser.Token) || string.IsNullOrEmpty(manicTimeUser.CookieSecret))
         throw new ArgumentException("ResetPassword arguments are missing.");

      var serverUser = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(manicTimeUser.UserType, manicTimeUser.UserKey), cancellationToken).ConfigureAwait(false)).SingleOrDefault();
      // A missing user, a user with no pending reset, or a decrypted secret that doesn't match all
      // return null rather than throwing.
      if (serverUser == null || serverUser.PasswordResetSecret == null || KeyCipher.DecryptText(serverUser.PasswordResetSecret) != manicTimeUser.PasswordResetSecret)
         return null;

      var newPasswordHash = _passwordHasher.HashPassword(manicTimeUser.Password);
      // The token and cookie secret are encrypted reversibly with KeyCipher, while the password
      // gets a one-way hash.
      var newTokenHash = KeyCipher.EncryptText(manicTimeUser.Token);
      var newCookieSecretHash = KeyCipher.EncryptText(manicTimeUser.CookieSecret);

      return await _userDatabase.SaveAsync(serverUser.ResetPassword(newPasswordHash, newTokenHash, newCookieSecretHash), cancellationToken).ConfigureAwait(false);
   }
}
