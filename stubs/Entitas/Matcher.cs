// Replacement for Entitas' matcher: which component indices an entity must have all of, any of or none of; equal matchers compare and hash alike.
using System.Collections.Generic;
using System.Linq;

namespace Entitas
{
    public interface IMatcher<TEntity> where TEntity : class, IEntity
    {
        int[] indices { get; }
        bool Matches(TEntity entity);
    }

    public interface INoneOfMatcher<TEntity> : IMatcher<TEntity> where TEntity : class, IEntity
    {
    }

    public interface IAnyOfMatcher<TEntity> : INoneOfMatcher<TEntity> where TEntity : class, IEntity
    {
        INoneOfMatcher<TEntity> NoneOf(params int[] indices);
        INoneOfMatcher<TEntity> NoneOf(params IMatcher<TEntity>[] matchers);
    }

    public interface IAllOfMatcher<TEntity> : IAnyOfMatcher<TEntity> where TEntity : class, IEntity
    {
        IAnyOfMatcher<TEntity> AnyOf(params int[] indices);
        IAnyOfMatcher<TEntity> AnyOf(params IMatcher<TEntity>[] matchers);
    }

    public class Matcher<TEntity> : IAllOfMatcher<TEntity> where TEntity : class, IEntity
    {
        static readonly int[] None = new int[0];

        int[] _allOfIndices = None;
        int[] _anyOfIndices = None;
        int[] _noneOfIndices = None;
        int[] _indices;

        /// <summary>Names used when the matcher is printed; set by the generated matchers.</summary>
        public string[] componentNames { get; set; }

        public int[] indices => _indices ?? (_indices = Merge(_allOfIndices, _anyOfIndices, _noneOfIndices));

        Matcher()
        {
        }

        public static IAllOfMatcher<TEntity> AllOf(params int[] indices) => new Matcher<TEntity> { _allOfIndices = Merge(indices) };

        public static IAllOfMatcher<TEntity> AllOf(params IMatcher<TEntity>[] matchers) => new Matcher<TEntity> { _allOfIndices = Merge(matchers), componentNames = NamesOf(matchers) };

        public static IAnyOfMatcher<TEntity> AnyOf(params int[] indices) => new Matcher<TEntity> { _anyOfIndices = Merge(indices) };

        public static IAnyOfMatcher<TEntity> AnyOf(params IMatcher<TEntity>[] matchers) => new Matcher<TEntity> { _anyOfIndices = Merge(matchers), componentNames = NamesOf(matchers) };

        // A matcher may already be the key of a group, so each step of the chain builds a new one.
        IAnyOfMatcher<TEntity> IAllOfMatcher<TEntity>.AnyOf(params int[] indices) => With(Merge(indices), _noneOfIndices, null);

        IAnyOfMatcher<TEntity> IAllOfMatcher<TEntity>.AnyOf(params IMatcher<TEntity>[] matchers) => With(Merge(matchers), _noneOfIndices, NamesOf(matchers));

        public INoneOfMatcher<TEntity> NoneOf(params int[] indices) => With(_anyOfIndices, Merge(indices), null);

        public INoneOfMatcher<TEntity> NoneOf(params IMatcher<TEntity>[] matchers) => With(_anyOfIndices, Merge(matchers), NamesOf(matchers));

        Matcher<TEntity> With(int[] anyOf, int[] noneOf, string[] names) => new Matcher<TEntity>
        {
            _allOfIndices = _allOfIndices,
            _anyOfIndices = anyOf,
            _noneOfIndices = noneOf,
            componentNames = componentNames ?? names
        };

        public bool Matches(TEntity entity)
        {
            return (_allOfIndices.Length == 0 || entity.HasComponents(_allOfIndices))
                && (_anyOfIndices.Length == 0 || entity.HasAnyComponent(_anyOfIndices))
                && (_noneOfIndices.Length == 0 || !entity.HasAnyComponent(_noneOfIndices));
        }

        static int[] Merge(params int[][] lists) => lists.SelectMany(l => l).Distinct().OrderBy(i => i).ToArray();

        /// <summary>
        /// This stub merges in every index of each sub-matcher. Entitas throws a MatcherException
        /// when a sub-matcher has any count of indices other than one.
        /// </summary>
        static int[] Merge(IMatcher<TEntity>[] matchers) => Merge(matchers.Select(m => m.indices).ToArray());

        static string[] NamesOf(IMatcher<TEntity>[] matchers) => matchers.OfType<Matcher<TEntity>>().Select(m => m.componentNames).FirstOrDefault(n => n != null);

        public override bool Equals(object obj)
        {
            return obj is Matcher<TEntity> other
                && _allOfIndices.SequenceEqual(other._allOfIndices)
                && _anyOfIndices.SequenceEqual(other._anyOfIndices)
                && _noneOfIndices.SequenceEqual(other._noneOfIndices);
        }

        public override int GetHashCode()
        {
            int hash = 17;
            foreach (var list in new[] { _allOfIndices, _anyOfIndices, _noneOfIndices })
            {
                hash = hash * 31 + list.Length;
                foreach (var index in list)
                    hash = hash * 31 + index;
            }
            return hash;
        }

        public override string ToString()
        {
            var parts = new List<string>();
            if (_allOfIndices.Length > 0) parts.Add("AllOf(" + Names(_allOfIndices) + ")");
            if (_anyOfIndices.Length > 0) parts.Add("AnyOf(" + Names(_anyOfIndices) + ")");
            if (_noneOfIndices.Length > 0) parts.Add("NoneOf(" + Names(_noneOfIndices) + ")");
            return string.Join(".", parts);
        }

        string Names(int[] list) => string.Join(", ", list.Select(i => componentNames != null && i < componentNames.Length ? componentNames[i] : i.ToString()));
    }
}
