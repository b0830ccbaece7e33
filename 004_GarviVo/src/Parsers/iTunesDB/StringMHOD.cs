/*
 * Base for MHOD elements whose content is a string, read and written through Data.
 */
using GarviVo.Parsers.iTunesDB;
using IPhoneConnector;

namespace GarviVo.Parsers.iTunesDB
{
	internal abstract class StringMHOD : BaseMHODElement
	{
		public abstract string Data { get; set; }
	}
}
