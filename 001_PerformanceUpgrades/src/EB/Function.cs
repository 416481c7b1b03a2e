namespace EB
{
    public delegate TResult Function<TResult>();
}
