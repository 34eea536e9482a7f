// Stand-in for Configurator.Shared.Functional (outside library): the chaining forms the project calls.
using System;
using System.Threading.Tasks;

namespace Configurator.Shared.Functional
{
    public static class ResultExtensions
    {
        public static Result<T> ToResult<T>(this T value) where T : class =>
            value != null ? Result.Ok(value) : Result.Fail<T>("Value is null");

        public static Result<T> ToResult<T>(this Maybe<T> maybe, string error) =>
            maybe.HasValue ? Result.Ok(maybe.Value) : Result.Fail<T>(error);

        public static async Task<Result<T>> ToResult<T>(this Task<Maybe<T>> maybe, string error) =>
            (await maybe.ConfigureAwait(false)).ToResult(error);

        public static Result<K> OnSuccess<T, K>(this Result<T> result, Func<T, K> func) =>
            result.IsSuccess ? Result.Ok(func(result.Value)) : Result.Fail<K>(result.Error);

        public static Result<K> OnSuccess<T, K>(this Result<T> result, Func<T, Result<K>> func) =>
            result.IsSuccess ? func(result.Value) : Result.Fail<K>(result.Error);

        public static Maybe<K> OnSuccess<T, K>(this Result<T> result, Func<T, Maybe<K>> func) =>
            result.IsSuccess ? func(result.Value) : default;

        public static Task<Result<K>> OnSuccess<T, K>(this Result<T> result, Func<T, Task<Result<K>>> func) =>
            result.IsSuccess ? func(result.Value) : Task.FromResult(Result.Fail<K>(result.Error));

        public static Task<Result> OnSuccess<T>(this Result<T> result, Func<T, Task<Result>> func) =>
            result.IsSuccess ? func(result.Value) : Task.FromResult(Result.Fail(result.Error));

        public static Result<T> Ensure<T>(this Result<T> result, Func<T, bool> predicate, string error) =>
            result.IsFailure || predicate(result.Value) ? result : Result.Fail<T>(error);

        public static async Task<Result> OnSuccess(this Task<Result> task, Action action)
        {
            var result = await task.ConfigureAwait(false);
            if (result.IsSuccess)
            {
                action();
            }

            return result;
        }

        public static async Task<Result> OnSuccess(this Task<Result> task, Func<Task<Result>> func)
        {
            var result = await task.ConfigureAwait(false);
            return result.IsSuccess ? await func().ConfigureAwait(false) : result;
        }

        public static async Task<Result<K>> OnSuccess<K>(this Task<Result> task, Func<Task<Result<K>>> func)
        {
            var result = await task.ConfigureAwait(false);
            return result.IsSuccess ? await func().ConfigureAwait(false) : Result.Fail<K>(result.Error);
        }

        public static async Task<Result> OnFailure(this Task<Result> task, Action action)
        {
            var result = await task.ConfigureAwait(false);
            if (result.IsFailure)
            {
                action();
            }

            return result;
        }

        public static async Task<Result> OnBoth(this Task<Result> task, Action<Result> action)
        {
            var result = await task.ConfigureAwait(false);
            action(result);
            return result;
        }

        public static async Task<Result<K>> OnSuccess<T, K>(this Task<Result<T>> task, Func<T, Result<K>> func) =>
            (await task.ConfigureAwait(false)).OnSuccess(func);

        public static async Task<Maybe<K>> OnSuccess<T, K>(this Task<Result<T>> task, Func<T, Maybe<K>> func) =>
            (await task.ConfigureAwait(false)).OnSuccess(func);

        public static async Task<Result<K>> OnSuccess<T, K>(this Task<Result<T>> task, Func<T, Task<Result<K>>> func) =>
            await (await task.ConfigureAwait(false)).OnSuccess(func).ConfigureAwait(false);

        public static async Task<Result> OnSuccess<T>(this Task<Result<T>> task, Func<T, Task<Result>> func) =>
            await (await task.ConfigureAwait(false)).OnSuccess(func).ConfigureAwait(false);

        public static async Task<Result> OnSuccess<T>(this Task<Result<T>> task, Func<T, Result> func)
        {
            var result = await task.ConfigureAwait(false);
            return result.IsSuccess ? func(result.Value) : result;
        }

        public static async Task<Result<T>> OnSuccess<T>(this Task<Result<T>> task, Action<T> action)
        {
            var result = await task.ConfigureAwait(false);
            if (result.IsSuccess)
            {
                action(result.Value);
            }

            return result;
        }

        public static async Task<Result<T>> OnFailure<T>(this Task<Result<T>> task, Action action)
        {
            var result = await task.ConfigureAwait(false);
            if (result.IsFailure)
            {
                action();
            }

            return result;
        }

        public static async Task<Result<T>> Ensure<T>(this Task<Result<T>> task, Func<T, bool> predicate, string error) =>
            (await task.ConfigureAwait(false)).Ensure(predicate, error);
    }
}
