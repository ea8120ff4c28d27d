// AgileObjects.AgileMapper 的替身(本机 NuGet 没有该包): Mapper.Map(x).ToANew<T>() 交给 Mapster 完成
using Mapster;

namespace AgileObjects.AgileMapper
{
    public static class Mapper
    {
        public static MappingSource<TSource> Map<TSource>(TSource source)
        {
            return new MappingSource<TSource>(source);
        }
    }

    public class MappingSource<TSource>(TSource source)
    {
        public TResult ToANew<TResult>()
        {
            return source == null ? default : source.Adapt<TResult>();
        }
    }
}
