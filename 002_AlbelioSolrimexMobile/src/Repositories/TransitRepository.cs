using SQLite;
using Albelio.Solrimex.Api;
using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.MobileMaui;

namespace Albelio.Solrimex.Mobile.Repositories
{
    /// <summary>
    /// Repositorio para acceso a los datos de vehiculos.
    /// </summary>
    public class TransitRepository
    {
        /// <summary>
        /// Busca toda la informacion de un vehiculos en función de su servicio mecanico.
        /// </summary>
        /// <param name="so">Servicio mecanico (Service order)</param>
        /// <returns></returns>
        public static List<TransitDef> FindDefByServiceOrder(string so)
        {
            // CAST(Reference as decimal) sorts references as numbers, not text, so "10" sorts
            // above "9". DESC puts the highest reference first.
            return App.Database.Connection.Query<TransitDef>("SELECT * FROM TransitDef WHERE Last_Service_Order_No = ? ORDER BY CAST(Reference as decimal) DESC", so).ToList();
        }

        /// <summary>
        /// Busca toda la informacion de los vehiculos en función de la clave de su hoja de trabajo.
        /// </summary>
        /// <param name="guid">Clave de la hoja de trabajo</param>
        /// <returns></returns>
        public static List<TransitInput> FindInputByWorksheet(string guid)
        {
            return App.Database.Connection.Query<TransitInput>("SELECT * FROM TransitInput WHERE GuidReference = ?", guid).ToList();
        }

        /// <summary>
        /// Busca toda la informacion de un vehiculos en función de su codigo y oficina.
        /// </summary>
        /// <param name="code">Codigo del vehiculo</param>
        /// <param name="location">Oficina</param>
        /// <returns></returns>
        public static TransitDef FindDefByCodeAndLocation(string code, string location)
        {
            // LIKE without added wildcards matches the whole code, ignoring ASCII case. If several
            // rows match, only the first one returned is kept, and no ORDER BY fixes which one
            // that is.
            return App.Database.Connection.Query<TransitDef>("SELECT * FROM TransitDef WHERE Code like ? AND Location_Code = ?", code, location).ToList().FirstOrDefault();
        }


        /// <summary>
        /// Busca toda la informacion de un vehiculo en función de su oficina.
        /// </summary>
        /// <param name="location">Zona o Oficina</param>
        /// <returns></returns>
        public static List<TransitDef> FindDefByLocation(string location)
        {
            return App.Database.Connection.Query<TransitDef>("SELECT * FROM TransitDef WHERE Location_Code = ?", location).ToList();
        }

        /// <summary>
        /// Busca toda la informacion de un vehiculos en función de su código.
        /// </summary>
        /// <param name="code">Código del vehículo</param>
        /// <returns></returns>
        public static List<TransitDef> FindDefByCode(string code)
        {
            return App.Database.Connection.Query<TransitDef>("SELECT * FROM TransitDef WHERE Code like ?", code).ToList();
        }

        /// <summary>
        /// Busca toda la informacion de un vehiculos en función de su codigo final.
        /// </summary>
        /// <param name="code">Codigo final del vehículo</param>
        /// <param name="location">Oficina</param>
        /// <returns></returns>
        public static TransitDef FindDefByCodeLastPartAndLocation(string code, string location)
        {
             // The leading % turns the pattern into "ends with code". For code "123", both "AB123"
             // and "123" match. Only the first returned row is kept.
             return App.Database.Connection.Query<TransitDef>("SELECT * FROM TransitDef WHERE Code like ? AND Location_Code = ?", "%" + code, location).ToList().FirstOrDefault();
        }

        /// <summary>
        /// Busca toda la informacion de un vehiculos en función de su codigo final.
        /// </summary>
        /// <param name="code">Codigo final del vehículo</param>
        /// <returns></returns>
        public static List<TransitDef> FindDefByCodeLastPart(string code)
        {
            // Same "ends with code" pattern as above, but in every location, and all matches are
            // returned.
            return App.Database.Connection.Query<TransitDef>("SELECT * FROM TransitDef WHERE Code like ?", "%" + code).ToList();
        }

        /// <summary>
        /// Busca toda la informacion de un vehiculos en función de su referencia y oficina.
        /// </summary>
        /// <param name="reference">Referencia del vehiculo</param>
        /// <param name="location">Oficina</param>
        /// <returns></returns>
        public static TransitDef FindDefByReferenceAndLocation(string reference, string location)
        {
            // References can repeat within a location, so this returns the first match or null
            // when there is none.
            return FindMultipleDefByReferenceAndLocation(reference, location).FirstOrDefault();
        }


        /// <summary>
        /// Busca toda la informacion de un vehiculos en función de su referencia y oficina.
        /// </summary>
        /// <param name="reference">Referencia del vehiculo</param>
        /// <param name="location">Oficina</param>
        /// <returns></returns>
        public static List<TransitDef> FindMultipleDefByReferenceAndLocation(string reference, string location)
        {
            return App.Database.Connection.Query<TransitDef>("SELECT * FROM TransitDef WHERE Reference = ? AND Location_Code = ?", reference, location).ToList();
        }


        /// <summary>
        /// Busca toda la informacion de un vehiculo en función de su referencia y oficina.
        /// </summary>
        /// <param name="reference">Referencia del vehiculo</param>
        /// <param name="location">Zona o Oficina</param>
        /// <returns></returns>
        public static TransitDef FindDefByReferenceAndLocationAddType1(string reference, string location)
        {
            // Transit_type = 1 limits the match to the vehicle type that FindSurveyByLocation
            // lists.
            return App.Database.Connection.Query<TransitDef>("SELECT * FROM TransitDef WHERE Reference = ? AND Location_Code = ? AND Transit_type = 1", reference, location).ToList().FirstOrDefault();
        }

        /// <summary>
        /// Busca toda la informacion de un vehiculos en función de su referencia y oficina.
        /// </summary>
        /// <param name="reference">Referencia del vehiculo</param>
        /// <param name="location">Oficina</param>
        /// <returns></returns>
        public static TransitInput FindInputByReferenceAndLocation(string reference, string location)
        {
            return App.Database.Connection.Query<TransitInput>("SELECT * FROM TransitInput WHERE Reference = ? AND Location_Code = ?", reference, location).ToList().FirstOrDefault();
        }

        /// <summary>
        /// Busca toda la informacion de un vehiculos en función de su referencia.
        /// </summary>
        /// <param name="reference">Referencia del vehículo</param>
        /// <returns></returns>
        public static List<TransitDef> FindDefByReference(string reference)
        {
            return App.Database.Connection.Query<TransitDef>("SELECT * FROM TransitDef WHERE Reference = ?", reference).ToList();
        }

        /// <summary>
        /// Busca toda la informacion de un vehiculos en función de su código y servicio mecanico.
        /// </summary>
        /// <param name="code">Código del vehículo</param>
        /// <param name="so">Servicio mecanico (Service order)</param>
        /// <returns></returns>
        public static TransitDef FindDefByCodeAndServiceOrder(string code, string so)
        {
            return App.Database.Connection.Query<TransitDef>("SELECT * FROM TransitDef WHERE Code like ? AND Last_Service_Order_No = ?", code, so).ToList().FirstOrDefault();
        }

        /// <summary>
        /// Busca toda la informacion de un vehiculos en función de su referencia y servicio mecanico.
        /// </summary>
        /// <param name="reference">Referencia del vehículo</param>
        /// <param name="so">Servicio mecanico (Service order)</param>
        /// <returns></returns>
        public static TransitDef FindDefByReferenceAndServiceOrder(string reference, string so)
        {
            return App.Database.Connection.Query<TransitDef>("SELECT * FROM TransitDef WHERE Reference = ? AND Last_Service_Order_No = ?", reference, so).ToList().FirstOrDefault();
        }

        /// <summary>
        /// Busca toda la informacion de los vehiculos en función de su oficina.
        /// </summary>
        /// <param name="location">Zona o Oficina</param>
        /// <returns></returns>
        public static List<TransitDef> FindDefOpenByLocation(string location, string orderType = null)
        {
            // Open means status 0, 1 or 2. Because orderType is upper-cased before the comparison,
            // "onderhoud" in any casing adds status 6, giving "0, 1, 2,6".
            string statusFilter = "0, 1, 2";
            if(!String.IsNullOrWhiteSpace(orderType) && orderType.ToUpper().Equals("ONDERHOUD"))
            {
                statusFilter += ",6";
            }
            // statusFilter goes into the SQL as text and is built only from the literals above. At
            // most 500 rows are returned, lowest numeric reference first.
            return App.Database.Connection.Query<TransitDef>("SELECT * FROM TransitDef WHERE Location_code = ? AND Transit_Type = 0 AND Status IN (" + statusFilter + ") ORDER BY CAST(Reference as decimal) LIMIT 500", location).ToList();

        }

        /// <summary>
        /// Busca toda la informacion de los vehiculos sin plan en función de su oficina.
        /// </summary>
        /// <param name="location">Zona o Oficina</param>
        /// <returns></returns>
        public static List<TransitDef> FindNotOnPlanByLocation(string location)
        {
            // Only an empty-string Floor_Plan counts as "not on plan". A NULL Floor_Plan does not
            // match = ''.
            return App.Database.Connection.Query<TransitDef>("SELECT * FROM TransitDef WHERE Location_code = ? AND Floor_Plan = '' ORDER BY CAST(Reference as decimal) LIMIT 500", location).ToList();

        }

        /// <summary>
        /// Busca toda la informacion de los vehiculos en función de su oficina.
        /// </summary>
        /// <param name="location">Zona o Oficina</param>
        /// <returns></returns>
        public static List<TransitDef> FindSurveyByLocation(string location)
        {
            return App.Database.Connection.Query<TransitDef>("SELECT * FROM TransitDef WHERE Location_code = ? AND Transit_Type = 1 ORDER BY CAST(Reference as decimal) LIMIT 500", location).ToList();

        }

        /// <summary>
        /// Devuelve el numero de vehiculos de tipo alta
        /// </summary>
        public static int CountSurveyByLocation(string location)
        {
            // count(*) returns a single row, so LIMIT 500 does not cap the count the way it caps
            // FindSurveyByLocation's list.
            return App.Database.Connection.ExecuteScalar<int>("SELECT count(*) FROM TransitDef WHERE Location_code = ? AND Transit_Type = 1 ORDER BY CAST(Reference as decimal) LIMIT 500", location);

        }

        /// <summary>
        /// Busca toda la informacion de vehiculos en función del filtro indicado y de su oficina.
        /// </summary>
        /// <param name="location">Zona o Oficina</param>
        /// <param name="param">Filtro de busqueda</param>
        /// <param name="orderType">Tipo de orden de servicio, en caso de ser 'mantenimiento' retorna los vehiculo devueltos</param>
        /// <returns></returns>
        public static List<TransitDef> FindDefOpenByLocationAndParams(string location, string param, string orderType = null)
        {
            string statusFilter = "0, 1, 2";
            // Same status rule as FindDefOpenByLocation, and both must stay in step.
            if (!String.IsNullOrWhiteSpace(orderType) && orderType.ToUpper().Equals("ONDERHOUD"))
            {
                statusFilter += ",6";
            }

            // param is inserted as written as an SQL condition after AND. It must be a complete
            // boolean expression over TransitDef columns; an empty param leaves "AND ORDER BY",
            // which is invalid SQL.
            string sql = $"SELECT * FROM TransitDef WHERE Location_code = ? AND Transit_Type = 0  AND Status IN ({statusFilter}) AND {param} ORDER BY CAST(Reference as decimal) LIMIT 500";

            return App.Database.Connection.Query<TransitDef>(sql, location).ToList();
        }

        /// <summary>
        /// Busca toda la informacion de vehiculos en función del filtro indicado y de su oficina.
        /// </summary>
        /// <param name="location">Zona o Oficina</param>
        /// <param name="param">Filtro de busqueda</param>
        /// <param name="transit_type">Tipo de vehiculo</param>
        /// <returns></returns>
        public static List<TransitDef> FindDefByLocationAndParams(string location, string param, int transit_type = 0)
        {
            // transit_type is interpolated as an int. The default 0 selects the same type as the
            // open-vehicle queries.
            string sql = $"SELECT * FROM TransitDef WHERE Location_code = ? AND Transit_Type = {transit_type} AND {param} ORDER BY CAST(Reference as decimal) LIMIT 500";

            return App.Database.Connection.Query<TransitDef>(sql, location).ToList();
        }

        /// <summary>
        /// Busca toda la informacion de vehiculos sin plan en función del filtro indicado y de su oficina.
        /// </summary>
        /// <param name="location">Zona o Oficina</param>
        /// <param name="param">Filtro de busqueda</param>
        /// <param name="transit_type">Tipo de vehiculo</param>
        /// <returns></returns>
        public static List<TransitDef> FindDefByLocationAndParamsNotOnPlan(string location, string param, int transit_type = 0)
        {
            // Combines the "not on plan" rule (Floor_plan = '') with the caller's condition. param
            // has the same requirements as in FindDefOpenByLocationAndParams.
            string sql = $"SELECT * FROM TransitDef WHERE Location_code = ? AND Transit_Type = {transit_type} AND Floor_plan = '' AND {param} ORDER BY CAST(Reference as decimal) LIMIT 500";

            return App.Database.Connection.Query<TransitDef>(sql, location).ToList();
        }

        /// <summary>
        /// Busca toda la informacion de un vehiculo en función de su código y servicio mecanico.
        /// </summary>
        /// <param name="code">Código del vehículo</param>
        /// <param name="so">Servicio mecanico (Service order)</param>
        /// <returns></returns>
        public static TransitInput FindInputByCodeAndServiceOrder(string code, string so)
        {
            // TransitInput keeps the order in Service_Order_No, while TransitDef uses
            // Last_Service_Order_No.
            return App.Database.Connection.Query<TransitInput>("SELECT * FROM TransitInput WHERE Code like ? AND Service_Order_No = ?", code, so).ToList().FirstOrDefault();
        }

        /// <summary>
        /// Busca si exite algún registro local asociado a un vehiculo en función de su código.
        /// </summary>
        /// <param name="code">Código del vehículo</param>
        /// <returns></returns>
        public static bool TransitsExitsByCode(string code)
        {
            // A code counts as present if it matches a row in either table, so a local input alone
            // is enough to return true.
            int countDef = App.Database.Connection.ExecuteScalar<int>("SELECT count(*) FROM TransitDef WHERE Code like ?", code);
            int countInput = App.Database.Connection.ExecuteScalar<int>("SELECT count(*) FROM TransitInput WHERE Code like ?", code);

            return countDef > 0 || countInput > 0;
        }

        /// <summary>
        /// Returns the highest numeric reference in the location, or "" when it has no vehicles.
        /// With references "8" and "12" the result is "12".
        /// </summary>
        public static string LastReference(string location)
        {
            var item = App.Database.Connection.Query<TransitDef>("SELECT * FROM TransitDef WHERE Location_code = ? ORDER BY CAST(Reference as decimal) DESC LIMIT 1", location).ToList().FirstOrDefault();
            if (item != null)
            {
                return item.Reference;
            }
            return "";
        }

        /// <summary>
        /// Same as LastReference, but limited to the given floor plan. Returns "" when the plan has
        /// no vehicles.
        /// </summary>
        public static string LastReferenceOnPlan(string location, int plan)
        {
            var item = App.Database.Connection.Query<TransitDef>("SELECT * FROM TransitDef WHERE Location_code = ? AND Floor_plan = ? ORDER BY CAST(Reference as decimal) DESC LIMIT 1", location, plan).ToList().FirstOrDefault();
            if (item != null)
            {
                return item.Reference;
            }
            return "";
        }

        /// <summary>
        /// Actualiza un vehiculo.
        /// </summary>
        /// <param name="transit">Vehículo a actualizar</param>
        public static void UpdateDef(TransitDef transit)
        {
            App.Database.Connection.Update(transit);
        }

        /// <summary>
        /// Añade un nuevo vehiculo.
        /// </summary>
        /// <param name="transit">Vehículo a añadir</param>
        public static void AddInput(TransitInput transit)
        {
            App.Database.Connection.Insert(transit);
            }

        /// <summary>
        /// Actualizar un vehiculo.
        /// </summary>
        /// <param name="transit">Vehículo a actualizar</param>
        public static void UpdateInput(TransitInput transit)
        {
            App.Database.Connection.Update(transit);
        }

        /// <summary>
        /// Elimina un vehiculo.
        /// </summary>
        /// <param name="transit">Vehículo a eliminar</param>
        internal static void RemoveInput(TransitInput transit)
        {
            var marker = MarkerRepository.FindByCode(transit.Code);
            if (marker != null && marker.SyncStatus == SyncStatus.Pending && marker.GuidReference == transit.LocalGuid)
            {
                MarkerRepository.Remove(transit.LocalGuid);
            }

            MarkerRepository.Remove(transit.LocalGuid);
            // Pictures and unit rows point to this input through LocalGuid and are deleted before
            // the input row itself.
            App.Database.Connection.Execute("DELETE FROM TransitPicture WHERE GuidReference = ?", transit.LocalGuid);
            App.Database.Connection.Execute("DELETE FROM UnitInput WHERE GuidReference = ?", transit.LocalGuid);
            // The input row is deleted last, by its primary key.
            App.Database.Connection.Delete(transit);
        }

        /// <summary>
        /// Busca opciones para autocompletar un campo, en función de las opciones mas usadas en los vehiculos y de una OS.
        /// </summary>
        /// <param name="field">Nombre del campo</param>
        /// <param name="so">Número de órden</param>
        /// <returns></returns>
        public static List<string> FindOptionsBySo(string field, string so)
        {
            // Obtiene las opciones usadas de los registros de la non conformidad
            List<OptionViewModel> queryInput = App.Database.Connection.Query<OptionViewModel>("SELECT " + field + " As option FROM TransitInput WHERE Service_Order_No = ?", so);
            // field is inserted as a column name, so it must exist in both TransitInput and
            // TransitDef. It is aliased to option so it maps onto OptionViewModel.
            List<OptionViewModel> queryDef = App.Database.Connection.Query<OptionViewModel>("SELECT " + field + " As option FROM TransitDef WHERE Last_Service_Order_No = ?", so);


            // Obtiene la última fila insertada para ponerla por delante del todo.
            OptionViewModel lastOption = null;
            // Without a stored internal key, the option from the input with the highest numeric
            // reference in this order is used instead.
            if (String.IsNullOrWhiteSpace(LastUnitInternalKey))           
            {
                lastOption = App.Database.Connection.Query<OptionViewModel>("SELECT " + field + " As option FROM TransitInput WHERE Service_Order_No = ? ORDER BY CAST(Reference as decimal) DESC LIMIT 1 ", so).FirstOrDefault();
            }
            else
            {
                lastOption = App.Database.Connection.Query<OptionViewModel>("SELECT " + field + " As option FROM TransitInput WHERE InternalKey = ? ", LastUnitInternalKey).FirstOrDefault();
            }

         

            // Crea la listado con las opciones en los 2 listados
            List<string> results = new List<string>();
            // Each source is de-duplicated first. Values common to both are removed by the
            // Distinct that follows.
            results.AddRange(queryInput.Select(x => x.Option).Distinct());
            results.AddRange(queryDef.Select(x => x.Option).Distinct());

            // Filtra las opciones para eliminar los nulos y ordenarlas.
            List<string> resultado = results.FindAll(x => !String.IsNullOrWhiteSpace(x)).Distinct().ToList();
            // List<string>.Sort uses the default string comparer, which follows the current
            // culture.
            resultado.Sort();


            if (lastOption != null)
            {
                // Moves the last used option to the front. Remove drops its sorted copy so it
                // appears once. ["A","B","C"] with last "B" becomes ["B","A","C"].
                resultado.Remove(lastOption.Option);
                resultado.Insert(0, lastOption.Option);
            }

            // Filtering again drops a blank last option that the Insert above may have put at
            // index 0.
            return resultado.FindAll(x => !String.IsNullOrWhiteSpace(x));
        }


        /// <summary>
        /// Variable que mantiene el interkey de la última incidencia referenciada en la SO            
        /// </summary>
        public static string LastUnitInternalKey { get; set; }

    }
}
