namespace MySportsPlugin
{
  /// <summary>
  /// A pair of two values, as Importer joins a league with one of its teams.
  /// </summary>
  public class j<T1, T2>
  {
    public T1 First;
    public T2 Second;

    public j(T1 first, T2 second)
    {
      First = first;
      Second = second;
    }
  }
}
