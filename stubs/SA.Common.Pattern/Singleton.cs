// Stand-in for Stan's Assets' SA.Common.Pattern.Singleton<T>: one instance of T, made when it is
// first asked for.
namespace SA.Common.Pattern
{
	public abstract class Singleton<T> where T : Singleton<T>, new()
	{
		static T _instance;

		public static T instance
		{
			get
			{
				if (_instance == null)
					_instance = new T();
				return _instance;
			}
		}
	}
}
