using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.MobileMaui;

// El espacio de nombres para lograr la separación del proyecto de negocio de Gapp
namespace Albelio.Solrimex.Mobile.Repositories
{
    /// <summary>
    /// Repositorio para acceso a los datos de herramientas del Mobile.
    /// </summary>
    public class ToolRepository
    {
        /// <summary>
        /// Busca todas las herramientas.
        /// </summary>
        /// <returns>Listado de herramientas</returns>
        public static List<Tool> All()
        {
            // Every query in this class sorts by the same three description columns, so a tool
            // keeps the same relative position in All, My, Offered and ToAccept.
            return App.Database.Connection.Query<Tool>("SELECT * FROM Tool ORDER BY ObjectTypeID_Descr, TypeID_Descr, BrandID_Descr").ToList();
        }
    
        /// <summary>
        /// Busca todas las herramientas del recurso indicado que no están ofrecidas.
        /// </summary>
        /// <param name="resourceNo">Recurso que tiene las herramientas</param>
        /// <returns>Listado de herramientas</returns>
        public static List<Tool> My(String resourceNo)
        {
            // NULL and the empty string in Offered_To both mean "not offered". My and Offered use
            // exactly opposite conditions, so each tool of a holder shows up in exactly one of
            // them.
            return App.Database.Connection.Query<Tool>("SELECT * FROM Tool WHERE Holder = ? AND (Offered_To IS null OR Offered_To = '') ORDER BY ObjectTypeID_Descr, TypeID_Descr, BrandID_Descr", resourceNo).ToList();
        }

        /// <summary>
        /// Busca todas las herramientas del recurso indicado que están ofrecidas.
        /// </summary>
        /// <param name="resourceNo">Recurso que tiene las herramientas</param>
        /// <returns>Listado de herramientas</returns>
        public static List<Tool> Offered(String resourceNo)
        {
            // This must stay the exact negation of the filter in My. Changing only one of them
            // puts tools in both lists or in neither.
            return App.Database.Connection.Query<Tool>("SELECT * FROM Tool WHERE Holder = ? AND Offered_To IS NOT null AND Offered_To <> '' ORDER BY ObjectTypeID_Descr, TypeID_Descr, BrandID_Descr", resourceNo).ToList();
        }

        /// <summary>
        /// Busca todas las herramientas ofrecidas al recurso indicado.
        /// </summary>
        /// <param name="resourceNo">Recurso al que se ofrecen las herramientas</param>
        /// <returns>Listado de herramientas</returns>
        public static List<Tool> ToAccept(String resourceNo)
        {
            // Filters on Offered_To only, not on Holder. An empty resourceNo matches every tool
            // whose Offered_To is '', and a null one matches nothing, since = never matches NULL.
            return App.Database.Connection.Query<Tool>("SELECT * FROM Tool WHERE Offered_To = ? ORDER BY ObjectTypeID_Descr, TypeID_Descr, BrandID_Descr", resourceNo).ToList();
        }

        /// <summary>
        /// Actualiza todas las herramientas del listado indicadas.
        /// </summary>
        /// <param name="tools">Listado a guardar</param>
        public static void UpdateAll(List<Tool> tools)
        {
            // Rows are matched by the Tool primary key, and tools that are not stored yet are not
            // inserted.
            App.Database.Connection.UpdateAll(tools);
        }


        /// <summary>
        /// Actualiza una herramienta indicada.
        /// </summary>
        /// <param name="tool">Herramienta a actualizar</param>
        public static void Update(Tool tool)
        {
            App.Database.Connection.Update(tool);
        }
    }
}
