/*
 * Manages portal user accounts through Entity Framework: looking users up by VAT number or id,
 * creating and updating them, toggling the active flag, and changing or resetting passwords. Each
 * database operation gets a fresh context from the injected factory and disposes it before
 * returning, so returned entities are detached and writes re-load the row by id before copying
 * values onto it. Password recovery takes two calls: RequestPassword stores a reset request whose
 * link carries a Base64 token built from the user id, the creation time and random hex, then
 * emails the link; ResetPassword later decodes that token, finds the matching unused request and,
 * if it is at most a day old, marks it used and saves the new password. Lookups log and rethrow
 * errors, while writes log and return false.
 */
using VELTADEX.Controllers.Services;
using VELTADEX.PortalCondomino.DAL;
using VELTADEX.PortalCondomino.Entities.Users;
using VELTADEX.UTL;
using VELTADEX.UTL.Helper;
using VELTADEX.UTL.Interfaces;
using Serilog;
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace VELTADEX.PortalCondomino.Services.Entidades
{
    public class UserService
    {
        #region VARIABLES

        private readonly ILogger _logger;
        /// <summary>
        /// Called once per operation; every method wraps the context in a using block, so no
        /// context outlives a single call. When the factory is null, every data method returns null
        /// or false instead of touching the database.
        /// </summary>
        private readonly Func<IAuthContext> _dbContextFactory;
        private readonly INotificationService _notification;
        #endregion

        #region CTOR

        public UserService(ILogger logger, Func<IAuthContext> dbContextFactory, INotificationService notification)
        {
            _logger = logger;
            _dbContextFactory = dbContextFactory;
            _notification = notification;
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Returns the first user whose VAT number equals the argument exactly, or null when none
        /// matches or no factory was supplied.
        /// </summary>
        public User GetUser(string vatnumber)
        {
            if (_dbContextFactory == null)
            {
                return null;
            }
            try
            {
                using (IAuthContext dbContext = _dbContextFactory())
                {
                    // FirstOrDefault runs the query inside the using block, so the result is
                    // materialised before the context is disposed; the entity comes back untracked
                    // because List applies AsNoTracking.
                    return List(dbContext).FirstOrDefault(sel => sel.VATNumber == vatnumber);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        public User GetUser(int id)
        {
            if (_dbContextFactory == null)
            {
                return null;
            }
            try
            {
                using (IAuthContext dbContext = _dbContextFactory())
                {
                    return List(dbContext).FirstOrDefault(sel => sel.Id == id);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        public async Task<bool> CreateUser(User user)
        {
            return await this.Create(user);
        }

        /// <summary>
        /// Validates the three inputs in order and stops at the first failure, returning a Result
        /// whose Success stays unset and whose Message explains the cause; only after all checks
        /// pass does it load the user and write the new password.
        /// </summary>
        public async Task<Result> ChangePassword(int userid, string current, string replacement, string confirmation)
        {
            Result res = new Result();
            if (string.IsNullOrEmpty(current) || string.IsNullOrEmpty(replacement) || string.IsNullOrEmpty(confirmation))
            {
                res.Message = "As passwords não podem estar vazias!";
                return res;
            }
            if (replacement != confirmation)
            {
                res.Message = "A password de confirmação não é igual à nova password!";
                return res;
            }
            // This compares the current password with the confirmation, which already equals the
            // replacement, so it rejects a new password identical to the current one.
            if (current == confirmation)
            {
                res.Message = "A nova password é a mesma que a anterior!";
                return res;
            }

            User user = await GetAsync(userid);
            if (user != null)
            {
                // A wrong current password is logged with the user id and answered with the same
                // generic message as a failed update.
                if (user.Password != current)
                {
                    _logger.Warning($"Tentativa de alteração de password para o user {user.Id} com password atual errada!");
                    res.Message = "Não foi possível alterar a password!";
                    return res;
                }
                user.Password = replacement;
                // Update copies the detached user's values onto a freshly loaded row, so the
                // Password change made above is what gets persisted.
                if (await Update(user))
                {
                    res.Success = true;
                }
                else
                {
                    res.Message = "Não foi possível alterar a password!";
                }
            }
            else
            {
                res.Message = "Não foi encontrado o utilizador";
            }
            return res;
        }

        /// <summary>
        /// Expects the token produced by RequestPassword, in the form "id_time_hex" encoded as
        /// Base64; for example user 42 gets a token decoding to "42_&lt;binary time&gt;_&lt;32 hex
        /// chars&gt;".
        /// </summary>
        public async Task<Result> ResetPassword(string token, string replacement, string confirmation)
        {
            Result res = new Result();
            if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty(replacement) || string.IsNullOrEmpty(confirmation))
            {
                res.Message = "As passwords não podem estar vazias!";
                return res;
            }
            if (replacement != confirmation)
            {
                res.Message = "A password de confirmação não é igual à nova password!";
                return res;
            }

            // Convert.FromBase64String throws FormatException on a token that is not valid Base64,
            // and nothing in this method catches it.
            string plain = Base64Decode(token);
            string[] split = plain.Split('_');
            // Only the first segment is used, the user id; a token with no underscore falls to the
            // "user not found" message at the end.
            if (split != null && split.Length > 1)
            {
                int userid = 0;
                // If the first segment is not a number, userid stays 0, GetAsync finds no user
                // with id 0 and the method answers "user not found".
                int.TryParse(split[0], out userid);

                User user = await GetAsync(userid);
                if (user != null)
                {
                    IQueryable<UserResetPasswordRequest> items = this.ListUserResetPasswordRequests(new FilterUserResetPasswordRequest { UserId = userid });
                    // The stored ResetUrl is the link with the token as its final part, so
                    // EndsWith matches the request created for exactly this token among the user's
                    // requests.
                    UserResetPasswordRequest found = items.FirstOrDefault(x => x.ResetUrl.EndsWith(token));

                    if (found != null && !found.Used)
                    {
                        // Age is measured with local time against the local CreatedAt stored by
                        // RequestPassword; a request made at 10:00 yesterday is accepted at 09:59
                        // today (0.999 days) and refused at 10:01.
                        TimeSpan t = DateTime.Now - found.CreatedAt;
                        if (t.TotalDays <= 1)
                        {
                            // The request is marked used before the password is written; the
                            // password update below proceeds regardless of this call's result.
                            found.Used = true;
                            await this.UpdateUserResetPasswordRequest(found);

                            user.Password = replacement;
                            if (await Update(user))
                            {
                                res.Success = true;
                            }
                            else
                            {
                                res.Message = "Não foi possível alterar a password!";
                            }

                            return res;
                        }
                    }

                    // Expired, reused and unknown tokens all get the same message; only the
                    // unknown and reused cases are logged.
                    if (found == null)
                    {
                        _logger.Warning("Tentativa de fazer reset de password com o token inexistente para o user " + userid);
                    }
                    else if (found.Used)
                    {
                        _logger.Warning("Tentativa de reutilizar token de reset de password (user " + userid + ")");
                    }
                    res.Message = "Não foi encontrado registo de pedido de alteração de password para este utilizador nas últimas 24 horas!";
                }
                else
                {
                    res.Message = "Não foi encontrado o utilizador";
                }
            }
            else
            {
                res.Message = "Não foi encontrado o utilizador";
            }
            return res;
        }

        /// <summary>
        /// The Result always carries the same message, whether or not the username matched, so
        /// callers cannot tell from the message if an account exists; Success is true only when the
        /// request was stored and the mail was sent.
        /// </summary>
        public async Task<Result> RequestPassword(string username, string context)
        {
            Result res = new Result();
            User user = this.GetUser(username);
            if (user != null)
            {
                DateTime cr = DateTime.Now;
                // The link points to the Account/ResetPassword page under the given context; the
                // token joins the user id, the creation time from DateTime.ToBinary and 32 random
                // hex characters with underscores, then Base64-encodes the whole string.
                string link = context + "/Account/ResetPassword?id=" + Base64Encode(user.Id + "_" + cr.ToBinary() + "_" + System.Security.Cryptography.RandomNumberGenerator.GetHexString(32));
                // The same timestamp cr is written to CreatedAt, which ResetPassword uses for its
                // one-day limit.
                if (await this.CreateUserResetPasswordRequest(new UserResetPasswordRequest
                {
                    CreatedAt = cr,
                    Destination = user.Email.Trim(),
                    ResetUrl = link,
                    UpdatedAt = cr,
                    Used = false,
                    UserId = user.Id
                }))
                {
                    // No mail is sent if storing the request fails, and Success then stays false.
                    res.Success = SendMail(user, link);
                }
            }
            else
            {
                _logger.Warning($"User '{username}' não encontrado para envio de email de recuperação de password");
            }
            res.Message = "Enviada mensagem com instruções para o email principal registado com a Sollatia";
            return res;
        }

        /// <summary>
        /// Returns false when the id matches no user; otherwise it sets Active and returns Update's
        /// result.
        /// </summary>
        public async Task<bool> SetStatus(int id, bool status)
        {
            User user = GetUser(id);

            if (user == null)
            {
                return false;
            }

            using (AuthContext dbContext = new AuthContext())
            {
                user.Active = status;
                return await Update(user);
            }
        }

        #endregion

        #region PASSWORD RESQUESTS

        /// <summary>
        /// Returns all reset requests when the filter is null or its UserId is not positive,
        /// otherwise only that user's requests.
        /// </summary>
        private IQueryable<UserResetPasswordRequest> ListUserResetPasswordRequests(FilterUserResetPasswordRequest filter)
        {
            if (_dbContextFactory == null)
            {
                return null;
            }
            try
            {
                using (IAuthContext dbContext = _dbContextFactory())
                {
                    IQueryable<UserResetPasswordRequest> query = dbContext.UserResetPasswordRequests.AsNoTracking().Select(f => f);

                    if (filter != null && filter.UserId > 0)
                    {
                        query = query.Where(sel => sel.UserId == filter.UserId);
                    }

                    // ToList executes the query before the context is disposed; the returned
                    // IQueryable is an in-memory wrapper, so later filtering such as
                    // ResetPassword's EndsWith runs in memory rather than against the database.
                    return query.ToList().AsQueryable();
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// Only new records are accepted: an Id above zero returns false without touching the
        /// database.
        /// </summary>
        private async Task<bool> CreateUserResetPasswordRequest(UserResetPasswordRequest registo)
        {
            if (registo.Id > 0 || _dbContextFactory == null)
            {
                return false;
            }

            try
            {
                using (IAuthContext dbContext = _dbContextFactory())
                {
                    dbContext.UserResetPasswordRequests.Add(registo);

                    await dbContext.SaveChangesAsync();

                    return true;
                }
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException e)
            {
                // Flattens every validation message into one line joined with ";"; entities with
                // errors "A","B" and "C" produce "A;B;C".
                _logger.Error(e.Message + " -----> " + e.EntityValidationErrors.Select(sel => sel.ValidationErrors.Select(x => x.ErrorMessage).Aggregate((prev, curr) => prev + ";" + curr)).Aggregate((prev, curr) => prev + ";" + curr), e);
                return false;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Requires a non-zero Id, then loads the tracked row and hands it with the input to
        /// UpdateProperties so SaveChanges can write the changes.
        /// </summary>
        internal async Task<bool> UpdateUserResetPasswordRequest(UserResetPasswordRequest registo)
        {
            if (registo.Id == 0 || _dbContextFactory == null)
            {
                return false;
            }

            try
            {
                using (IAuthContext dbContext = _dbContextFactory())
                {
                    UserResetPasswordRequest found = dbContext.UserResetPasswordRequests.FirstOrDefault(sel => sel.Id == registo.Id);

                    if (found != null)
                    {
                        dbContext.UpdateProperties(found, registo);
                    }

                    // Returns true only when SaveChanges reports at least one affected row, so a
                    // missing row or an update that changes nothing yields false.
                    return await dbContext.SaveChangesAsync() > 0;
                }
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException e)
            {
                _logger.Error(e.Message + " -----> " + e.EntityValidationErrors.Select(sel => sel.ValidationErrors.Select(x => x.ErrorMessage).Aggregate((prev, curr) => prev + ";" + curr)).Aggregate((prev, curr) => prev + ";" + curr), e);
                return false;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return false;
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Untracked query over users, shared by both GetUser overloads; it is only valid while the
        /// passed context is alive.
        /// </summary>
        private IQueryable<User> List(IAuthContext dbContext)
        {
            return dbContext.Users.AsNoTracking();
        }

        /// <summary>
        /// Asynchronous lookup by id used by the password flows; returns null for an unknown id or
        /// a missing factory and rethrows database errors after logging them.
        /// </summary>
        private async Task<User> GetAsync(int id)
        {
            if (_dbContextFactory == null)
            {
                return null;
            }
            try
            {
                using (IAuthContext dbContext = _dbContextFactory())
                {
                    return await dbContext.Users.AsNoTracking().FirstOrDefaultAsync(sel => sel.Id == id);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        private async Task<bool> Create(User registo)
        {
            // A user with an Id above zero is treated as existing and refused; negative or zero
            // ids are inserted.
            if (registo.Id > 0 || _dbContextFactory == null)
            {
                return false;
            }

            try
            {
                using (IAuthContext dbContext = _dbContextFactory())
                {
                    dbContext.Users.Add(registo);

                    return await dbContext.SaveChangesAsync() > 0;
                }
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException e)
            {
                _logger.Error(e.Message + " -----> " + e.EntityValidationErrors.Select(sel => sel.ValidationErrors.Select(x => x.ErrorMessage).Aggregate((prev, curr) => prev + ";" + curr)).Aggregate((prev, curr) => prev + ";" + curr), e);
                return false;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Unlike UpdateUserResetPasswordRequest, this returns true once SaveChanges completes,
        /// even when no row matched the id and nothing was written.
        /// </summary>
        internal async Task<bool> Update(User registo)
        {
            if (registo.Id == 0 || _dbContextFactory == null)
            {
                return false;
            }

            try
            {
                using (IAuthContext dbContext = _dbContextFactory())
                {
                    // The row is loaded with tracking so the values copied onto it by
                    // UpdateProperties are detected by SaveChanges.
                    User found = dbContext.Users.FirstOrDefault(sel => sel.Id == registo.Id);

                    if (found != null)
                    {
                        dbContext.UpdateProperties(found, registo);
                    }

                    await dbContext.SaveChangesAsync();

                    return true;
                }
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException e)
            {
                _logger.Error(e.Message + " -----> " + e.EntityValidationErrors.Select(sel => sel.ValidationErrors.Select(x => x.ErrorMessage).Aggregate((prev, curr) => prev + ";" + curr)).Aggregate((prev, curr) => prev + ";" + curr), e);
                return false;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// UTF-8 bytes to Base64; Base64Decode reverses it, so a round trip returns the original
        /// token text.
        /// </summary>
        private static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        private static string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        /// <summary>
        /// Sends the reset link to the user's e-mail with the name and link inserted into the
        /// message body, returning the notification service's Success flag.
        /// </summary>
        private bool SendMail(User user, string link)
        {
            return _notification.SendMessage(user.Email, "Restauro de credenciais de acesso ao nosso Portal do Condóminio", "\r\nExmo(a) Sr.(a) " + user.Name + ",\r\n<br/>\r\n<br/>\r\nRecebemos pedido de restauro de acesso ao nosso Portal do Condóminio.<br/>\r\n<br/>\r\nPara criar nova password deverá fazê-lo através do endereço abaixo nas próximas 24 horas: <br/>\r\n<a href='" + link + "'>Recuperação</a><br/>\r\n<br/>\r\nCaso não tenha requisitado este acesso pedimos que nos comunique.<br/>\r\nSollatia Lda\r\n", true, 10, null, null).Success;
        }

        #endregion
    }
}
