// Stand-in for the SequentialGuid package, which the registry here does not serve:
// new IDs that grow in SQL Server's uniqueidentifier sort order.
using System;

namespace SequentialGuid
{
    public abstract class SequentialGuidGeneratorBase<T> where T : SequentialGuidGeneratorBase<T>, new()
    {
        private readonly object sync = new object();
        private long lastStamp;

        public static T Instance { get; } = new T();

        public Guid NewGuid()
        {
            long stamp;
            lock (sync)
                stamp = lastStamp = Math.Max(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), lastStamp + 1);

            return Create(Guid.NewGuid().ToByteArray(), stamp);
        }

        protected abstract Guid Create(byte[] randomBytes, long stamp);
    }

    public sealed class SequentialSqlGuidGenerator : SequentialGuidGeneratorBase<SequentialSqlGuidGenerator>
    {
        /// <summary>
        /// SQL Server compares bytes 10 to 15 first, so the stamp goes there, most significant byte first.
        /// </summary>
        protected override Guid Create(byte[] randomBytes, long stamp)
        {
            for (int index = 15; index >= 10; index--, stamp >>= 8)
                randomBytes[index] = (byte)stamp;

            return new Guid(randomBytes);
        }
    }
}
