/*
 * Use cases for the addresses given to people: listing every kept record, saving one record for a
 * person and a part of the site, and removing it. Saving collects all failures before it keeps
 * anything. It then stamps new entries with the signed-in user and the time, and replaces the
 * record the store holds for the same person and path.
 */
using Misadex.Application.Results;
using Misadex.IpAccess;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;

namespace Misadex.Application.IpAccess.ListPersonAddresses
{
    public sealed record ListPersonAddressesOutput(IReadOnlyList<PersonAddresses> People);

    public sealed class ListPersonAddresses(IpAccessStore store)
    {
        public Task<Result<ListPersonAddressesOutput>> ExecuteAsync(CancellationToken cancellationToken = default)
            => Task.FromResult(Result<ListPersonAddressesOutput>.Success(new(store.People)));
    }
}

namespace Misadex.Application.IpAccess.SavePersonAddresses
{
    public sealed record SavePersonAddressesInput(string Person, string Name, string? Path, bool OnlyFromTheseAddresses, IReadOnlyList<IpEntry> Entries);

    /// <summary>Checks and keeps a person's addresses for a part of the site, in place of those kept before.</summary>
    public sealed class SavePersonAddresses(IpAccessStore store, IOptions<IpAccessOptions> options, IHttpContextAccessor http, TimeProvider time)
    {
        public Task<Result<PersonAddresses>> ExecuteAsync(SavePersonAddressesInput input, CancellationToken cancellationToken = default)
        {
            // A missing path means the whole site, "/", which needs no entry in the configured
            // Paths.
            string path = input.Path ?? "/";
            List<ResultError> errors = [.. IpAccessErrors.OfEntries(input.Entries, nameof(input.Entries), null)];
            if (string.IsNullOrWhiteSpace(input.Person))
            {
                // Inserted first, so a missing person heads the failures ahead of those of the
                // entries.
                errors.Insert(0, IpAccessErrors.Of("PersonRequired", nameof(input.Person)));
            }
            if (path != "/" && !options.Value.Paths.Contains(path, StringComparer.OrdinalIgnoreCase))
            {
                errors.Add(IpAccessErrors.Of("UnknownPath", null, ("path", path)));
            }
            if (input.Entries.Count == 0)
            {
                errors.Add(IpAccessErrors.Of("NoAddresses", nameof(input.Entries)));
            }
            // Nothing is stamped or saved when any check failed.
            if (errors.Count > 0)
            {
                return Task.FromResult(Result<PersonAddresses>.Failure(errors));
            }

            DateTime now = time.GetUtcNow().UtcDateTime;
            // Null when there is no current request or no signed-in user; ChangedBy and CreatedBy
            // are then null.
            string? user = Visitor.UserOf(http.HttpContext);
            // This changes the input's own entry objects, which the new record then shares through
            // its copied list.
            IpAccessErrors.Stamp(input.Entries, user, now);
            PersonAddresses person = new()
            {
                Person = input.Person,
                Name = input.Name,
                Path = path,
                OnlyFromTheseAddresses = input.OnlyFromTheseAddresses,
                Entries = [.. input.Entries],
                ChangedBy = user,
                ChangedAt = now,
            };
            // Replaces any record with the same person and the same path, ignoring case.
            store.Save(person);
            return Task.FromResult(Result<PersonAddresses>.Success(person));
        }
    }
}

namespace Misadex.Application.IpAccess.RemovePersonAddresses
{
    public sealed record RemovePersonAddressesInput(string Person, string Path);

    public sealed class RemovePersonAddresses(IpAccessStore store)
    {
        /// <summary>
        /// The person must match exactly and the path ignoring case; when nothing matches, the
        /// result is a NotKept failure.
        /// </summary>
        public Task<Result> ExecuteAsync(RemovePersonAddressesInput input, CancellationToken cancellationToken = default)
            => Task.FromResult(store.Remove(input.Person, input.Path)
                ? Result.Success()
                : Result.Failure(IpAccessErrors.Of("NotKept", null, ("person", input.Person))));
    }
}
