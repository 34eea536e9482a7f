// Stand-in for Configurator.Shared.Functional (outside library): the Result/Maybe types the project calls.
using System;

namespace Configurator.Shared.Functional
{
    public class Result
    {
        protected Result(bool isSuccess, string error)
        {
            IsSuccess = isSuccess;
            Error = error;
        }

        public bool IsSuccess { get; }

        public bool IsFailure => !IsSuccess;

        public string Error { get; }

        public static Result Ok() => new Result(true, null);

        public static Result Fail(string error) => new Result(false, error);

        public static Result<T> Ok<T>(T value) => new Result<T>(true, value, null);

        public static Result<T> Fail<T>(string error) => new Result<T>(false, default, error);
    }

    public sealed class Result<T> : Result
    {
        private readonly T _value;

        internal Result(bool isSuccess, T value, string error) : base(isSuccess, error)
        {
            _value = value;
        }

        public T Value => IsSuccess ? _value : throw new InvalidOperationException("No value for a failed result: " + Error);
    }

    public readonly struct Maybe<T>
    {
        private readonly T _value;

        private Maybe(T value)
        {
            _value = value;
            HasValue = value != null;
        }

        public bool HasValue { get; }

        public bool HasNoValue => !HasValue;

        public T Value => HasValue ? _value : throw new InvalidOperationException("Maybe has no value.");

        public static implicit operator Maybe<T>(T value) => new Maybe<T>(value);
    }
}
