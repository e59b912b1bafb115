/*
 * Joins path segments with a single "/" between them, treating null or empty segments as absent.
 * For example "a"+"b", "a/"+"/b" and "a"+"/b" all give "a/b".
 */
namespace VELVEREN.System.IO {
	using System;

	public static class Path {
		public static string Combine(string path1, string path2){
			if(path1 == null){
				if(path2 == null){
					return null;
				} else {
					return path2;	
				}
			}
			if(path2 == null){
				return path1;
			}
			
			int len1 = path1.Length;
			if(len1 == 0){
				return path2;
			}
			int len2 = path2.Length;
			if(path2.Length == 0){
				return path1;
			}
			
			if(path1.EndsWith("/")){
				if(len1 == 1){
					return path2;
				}
				if(path2.StartsWith("/")){
					if(len2 == 1){
						return path1;
					} else {
						return path1 + path2.Substring(1);
					}
				} else {
					return path1 + path2;
				}
			} else {
				if(path2.StartsWith("/")){
					return path1 + path2;
				} else {
					return path1 + "/" + path2;
				}	
			}
		}
		
		/// <summary>
		/// Folds left starting from null, so null entries are skipped and a null or empty argument
		/// list returns null. For example ("a", null, "b") gives "a/b".
		/// </summary>
		public static string Combine(params string[] paths){
			int count = paths.GetCount();
			string path = null;
			for(int i=0;i<count;++i){
				path = Path.Combine(path, paths[i]);
			}
			return path;
		}
	}
}
