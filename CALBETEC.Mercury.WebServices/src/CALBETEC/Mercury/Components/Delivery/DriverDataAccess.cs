using System;
using CALBETEC.Mercury.Common;

namespace CALBETEC.Mercury.Components.Delivery
{
    /// <summary>
    /// Reads the delivery drivers and the employees who may become one.
    /// </summary>
    public class DriverDataAccess : DeliveryDataAccessBase
    {
        private const string DRIVER_SQL =
            "SELECT d.EMPLOYEE_ID, e.FIRST_NAME, e.LAST_NAME, d.STORE_ID, d.ACTIVE_IND FROM DELIVERY_DRIVER d " +
            "JOIN EMPLOYEE e ON e.EMPLOYEE_ID = d.EMPLOYEE_ID ORDER BY e.LAST_NAME, e.FIRST_NAME, d.EMPLOYEE_ID";

        private const string EMPLOYEE_SQL =
            "SELECT e.EMPLOYEE_ID, e.LOGIN_NAME, e.FIRST_NAME, e.LAST_NAME, " +
            "CASE WHEN d.EMPLOYEE_ID IS NULL THEN 0 ELSE 1 END::smallint AS DRIVER_IND " +
            "FROM EMPLOYEE e LEFT JOIN DELIVERY_DRIVER d ON d.EMPLOYEE_ID = e.EMPLOYEE_ID " +
            "ORDER BY e.LAST_NAME, e.FIRST_NAME, e.EMPLOYEE_ID";

        public DriverDataAccess()
        {
        }

        /// <summary>
        /// Every delivery driver with the employee's name.
        /// </summary>
        public DriverEmpDataset DriverEmpLoad()
        {
            return Fill(new DriverEmpDataset(), DRIVER_SQL);
        }

        /// <summary>
        /// Every employee, and whether they are a driver.
        /// </summary>
        public EmpDataset LoadEmp()
        {
            return Fill(new EmpDataset(), EMPLOYEE_SQL);
        }
    }
}
