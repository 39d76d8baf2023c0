/*
 * Holds an author name, given to the constructor and writable later.
 */
using System;


namespace SOLVARIO.Outputs.Data {
	public class ExportAuthor {
		public ExportAuthor ( String name ) {
			Name = name;
		}
		public String Name { get; set; }
	}
}
