using System;
using System.Data;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.Picture
{
    /// <summary>
    /// Pictures of orders (the image bytes are kept in the PICTURE table), the ASK message that
    /// sends a ticket's picture link to the florist who sent the order, and the picture, e-mail
    /// and MNAPI settings.
    /// </summary>
    public class PictureDataAccess : MercuryDataComponentBase
    {
        private const string COLUMNS =
            "SELECT PICTURE_ID, INDV_ORG_ID, INDV_ORG_TYP_CD, PICTURE_TYPE, WIRE_CODE, DISPLAY_VAL, PICTURE_NUM, URL, " +
            "CLIENT_TRANS_ID, MNAPI_TRANS_ID, SENT_IND, ATTACH_DATE FROM PICTURE ";

        private const string LIST_SQL =
            COLUMNS + "WHERE INDV_ORG_ID = @indvOrgID AND INDV_ORG_TYP_CD = @indvOrgTypCD ORDER BY PICTURE_NUM, PICTURE_ID";

        private const string INFO_SQL = COLUMNS + "WHERE PICTURE_ID = @pictureID";

        private const string PHOTO_SQL = "SELECT PHOTO FROM PICTURE WHERE PICTURE_ID = @pictureID";

        private const string ATTACH_SQL =
            "INSERT INTO PICTURE (INDV_ORG_ID, INDV_ORG_TYP_CD, PHOTO, PICTURE_TYPE, WIRE_CODE, DISPLAY_VAL, PICTURE_NUM) " +
            "VALUES (@indvOrgID, @indvOrgTypCD, @photo, @pictureType, @wireCode, @displayVal, @count)";

        private const string REMOVE_SQL = "DELETE FROM PICTURE WHERE PICTURE_ID = @pictureID";

        // A ticket's PICTURE_ID follows its latest picture.
        private const string TICKET_PICTURE_SQL =
            "UPDATE TICKET SET PICTURE_ID = (SELECT max(p.PICTURE_ID) FROM PICTURE p " +
            "WHERE p.INDV_ORG_ID = TICKET.ID AND p.INDV_ORG_TYP_CD = 'A') WHERE ID = @ticketID";

        private const string URL_SQL =
            "UPDATE PICTURE SET URL = @url, CLIENT_TRANS_ID = @clientTransID, MNAPI_TRANS_ID = @mnapiTransID WHERE PICTURE_ID = @pictureID";

        private const string SENT_SQL = "UPDATE PICTURE SET SENT_IND = @sentInd WHERE PICTURE_ID = @pictureID";

        private const string EMPLOYEE_NAME_SQL =
            "SELECT concat_ws(' ', FIRST_NAME, LAST_NAME) FROM EMPLOYEE WHERE EMPLOYEE_ID = @employeeID";

        // The addresses the customer gave on the tickets of its sales (quoted: an untyped DataSet
        // keeps the column name as PostgreSQL gives it).
        private const string CUSTOMER_EMAILS_SQL =
            "SELECT DISTINCT t.EMAIL_ADDRESS AS \"EMAIL_ADDRESS\" FROM TICKET t JOIN SALE s ON s.ID = t.SALE_ID " +
            "WHERE s.CUST_ID = @indvOrgID AND t.EMAIL_ADDRESS IS NOT NULL ORDER BY 1";

        // The ticket with the wire message it came in on (none for an order taken in the shop).
        private const string TICKET_SQL =
            "SELECT t.ID AS TICKET_ID, t.SALE_ID, s.STORE_ID, s.CUST_ID, t.MSG_ID, m.MERCURY_NUM, m.SENDING_FLORIST, " +
            "r.NAME AS RECIPIENT_NAME, t.DELIV_DATE, t.PICTURE_ID, t.EMAIL_ADDRESS " +
            "FROM TICKET t JOIN SALE s ON s.ID = t.SALE_ID LEFT JOIN RECIPIENT r ON r.ID = t.RECIPIENT_ID " +
            "LEFT JOIN MSG m ON m.MSG_ID = t.MSG_ID WHERE t.ID = @ticketID";

        // An outbound ASK (type 2) back to the florist who sent the ticket's wire message, in the
        // same thread; the text is the Picture setting PictureAskMessageText.
        private const string ASK_SQL =
            "INSERT INTO MSG (TICKET_ID, SYSTEM_MSG_TYP_ID, WIRE_SERVICE_ID, SENDING_FLORIST, RECEIVING_FLORIST, STORE_ID, " +
            "MSG_DIRECTION, MERCURY_NUM, INTERNAL_MSG_ID, RECIPIENT_NAME, DELIV_DATE, MSG_TEXT, EMP_ID) " +
            "SELECT @ticketID, 2, m.WIRE_SERVICE_ID, m.RECEIVING_FLORIST, m.SENDING_FLORIST, m.STORE_ID, 2, m.MERCURY_NUM, " +
            "COALESCE(m.INTERNAL_MSG_ID, m.MSG_ID), m.RECIPIENT_NAME, m.DELIV_DATE, " +
            "replace(replace(COALESCE((SELECT SETTING_VALUE FROM CONFIG_SETTING WHERE CONFIG_GROUP_ID = @group " +
            "AND NAME = 'PictureAskMessageText'), '{url}'), '{url}', COALESCE(CAST(@url AS varchar), '')), '{type}', " +
            "COALESCE(CAST(@pictureType AS varchar), '')), @operatorID " +
            "FROM MSG m WHERE m.MSG_ID = @msgID AND m.SENDING_FLORIST IS NOT NULL";

        private const string CONFIG_SQL =
            "SELECT CONFIG_GROUP_ID, NAME, SETTING_VALUE FROM CONFIG_SETTING WHERE CONFIG_GROUP_ID = @group ORDER BY NAME";

        private const string MNAPI_SQL =
            "SELECT max(CASE WHEN NAME = 'MNAPIUrl' THEN SETTING_VALUE END) AS URL, " +
            "max(CASE WHEN NAME = 'MNAPIUserName' THEN SETTING_VALUE END) AS USER_NAME, " +
            "max(CASE WHEN NAME = 'MNAPIPassword' THEN SETTING_VALUE END) AS PASSWORD, " +
            "CAST(NULLIF(max(CASE WHEN NAME = 'MNAPITimeout' THEN SETTING_VALUE END), '') AS int) AS TIMEOUT " +
            "FROM CONFIG_SETTING WHERE CONFIG_GROUP_ID = @group";

        private const string EMAIL_OPTION_SQL =
            "SELECT STORE_ID, CUST_ID, EMAIL_ADDRESS, SEND_PICTURE_IND, SEND_DELIV_CONFIRM_IND FROM EMAIL_OPTION " +
            "WHERE STORE_ID = @storeID AND CUST_ID = @customerID";

        public PictureDataAccess() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// The pictures of one individual or organisation, in picture order.
        /// </summary>
        public PictureDataSet GetPictureList(int indvOrgId, string indvOrgTypCD)
        {
            PictureDataSet ds = new PictureDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text, LIST_SQL, ds,
                DataAccess.CreateParameter(Database, "@indvOrgID", indvOrgId),
                DataAccess.CreateParameter(Database, "@indvOrgTypCD", indvOrgTypCD));
            return ds;
        }

        /// <summary>
        /// Deletes the pictures of pdRemove (by PICTURE_ID) and returns the pictures their owners
        /// have left.
        /// </summary>
        public PictureDataSet RemovePicture(PictureDataSet pdRemove)
        {
            using (MercuryDataTransaction tx = DataAccess.CreateTransaction(Database))
            {
                foreach (PictureDataSet.PICTURERow row in pdRemove.PICTURE.Rows)
                {
                    DataAccess.ExecuteNonQuery(tx, CommandType.Text, REMOVE_SQL,
                        DataAccess.CreateParameter(Database, "@pictureID", row.PICTURE_ID));
                    SetTicketPicture(tx, row);
                }
                tx.Commit();
            }
            return ListOwners(pdRemove);
        }

        /// <summary>
        /// Sets the link and MNAPI transaction ids of a picture; returns the picture.
        /// </summary>
        public PictureDataSet UpdatePictureUrl(string url, string clientTransID, string mnapiTransID, int pictureID)
        {
            DataAccess.ExecuteNonQuery(Database, CommandType.Text, URL_SQL,
                DataAccess.CreateParameter(Database, "@url", url),
                DataAccess.CreateParameter(Database, "@clientTransID", clientTransID),
                DataAccess.CreateParameter(Database, "@mnapiTransID", mnapiTransID),
                DataAccess.CreateParameter(Database, "@pictureID", pictureID));
            return GetPictureInfo(pictureID);
        }

        /// <summary>
        /// Sets the sent flag of a picture; returns the picture.
        /// </summary>
        public PictureDataSet UpdateSentIndicator(int sentInd, int pictureID)
        {
            DataAccess.ExecuteNonQuery(Database, CommandType.Text, SENT_SQL,
                DataAccess.CreateParameter(Database, "@sentInd", sentInd),
                DataAccess.CreateParameter(Database, "@pictureID", pictureID));
            return GetPictureInfo(pictureID);
        }

        /// <summary>
        /// Stores the photo once for each owner (INDV_ORG_ID, INDV_ORG_TYP_CD) in pdAttach, as
        /// picture number count; returns the pictures those owners now have.
        /// </summary>
        public PictureDataSet AttachPicture(PictureDataSet pdAttach, byte[] photo, string wireCode, string attachDisplayVal, string pictureType, int count)
        {
            using (MercuryDataTransaction tx = DataAccess.CreateTransaction(Database))
            {
                foreach (PictureDataSet.PICTURERow row in pdAttach.PICTURE.Rows)
                {
                    DataAccess.ExecuteNonQuery(tx, CommandType.Text, ATTACH_SQL,
                        DataAccess.CreateParameter(Database, "@indvOrgID", row.INDV_ORG_ID),
                        DataAccess.CreateParameter(Database, "@indvOrgTypCD", row.INDV_ORG_TYP_CD),
                        DataAccess.CreateParameter(Database, "@photo", photo),
                        DataAccess.CreateParameter(Database, "@pictureType", pictureType),
                        DataAccess.CreateParameter(Database, "@wireCode", wireCode),
                        DataAccess.CreateParameter(Database, "@displayVal", attachDisplayVal),
                        DataAccess.CreateParameter(Database, "@count", count));
                    SetTicketPicture(tx, row);
                }
                tx.Commit();
            }
            return ListOwners(pdAttach);
        }

        /// <summary>
        /// Sends the picture link in an ASK message for each ticket of pictureTicketData that came
        /// in on a wire message; all or none: true only when every ticket got its message.
        /// </summary>
        public bool CreateASKMessage(PictureTicketDataset pictureTicketData, string url, string pictureType, int operatorID)
        {
            int created = 0;
            using (MercuryDataTransaction tx = DataAccess.CreateTransaction(Database))
            {
                foreach (PictureTicketDataset.PICTURE_TICKETRow row in pictureTicketData.PICTURE_TICKET.Rows)
                {
                    if (!row.IsMSG_IDNull())
                    {
                        created += DataAccess.ExecuteNonQuery(tx, CommandType.Text, ASK_SQL,
                            DataAccess.CreateParameter(Database, "@ticketID", row.TICKET_ID),
                            DataAccess.CreateParameter(Database, "@group", (int)ConfigGroup.Picture),
                            DataAccess.CreateParameter(Database, "@url", url),
                            DataAccess.CreateParameter(Database, "@pictureType", pictureType),
                            DataAccess.CreateParameter(Database, "@operatorID", operatorID),
                            DataAccess.CreateParameter(Database, "@msgID", row.MSG_ID));
                    }
                }
                if (created == 0 || created < pictureTicketData.PICTURE_TICKET.Rows.Count)
                {
                    return false;
                }
                tx.Commit();
            }
            return true;
        }

        /// <summary>
        /// The image bytes of a picture; null if there is none.
        /// </summary>
        public byte[] ViewPicture(int pictureID)
        {
            return DataAccess.ExecuteScalar(Database, CommandType.Text, PHOTO_SQL,
                DataAccess.CreateParameter(Database, "@pictureID", pictureID)) as byte[];
        }

        /// <summary>
        /// The employee's first and last name; null if there is no such employee.
        /// </summary>
        public string GetEmployeeName(int employeeID)
        {
            return DataAccess.ExecuteScalar(Database, CommandType.Text, EMPLOYEE_NAME_SQL,
                DataAccess.CreateParameter(Database, "@employeeID", employeeID)) as string;
        }

        /// <summary>
        /// The customer's e-mail addresses (column EMAIL_ADDRESS).
        /// </summary>
        public DataSet GetCustomerEmails(int indvOrgID)
        {
            return DataAccess.ExecuteDataset(Database, CommandType.Text, CUSTOMER_EMAILS_SQL,
                DataAccess.CreateParameter(Database, "@indvOrgID", indvOrgID));
        }

        public PictureDataSet GetPictureInfo(int pictureID)
        {
            PictureDataSet ds = new PictureDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text, INFO_SQL, ds,
                DataAccess.CreateParameter(Database, "@pictureID", pictureID));
            return ds;
        }

        public PictureTicketDataset GetPictureTicketInfo(int ticketID)
        {
            PictureTicketDataset ds = new PictureTicketDataset();
            DataAccess.ExecuteDataset(Database, CommandType.Text, TICKET_SQL, ds,
                DataAccess.CreateParameter(Database, "@ticketID", ticketID));
            return ds;
        }

        public ConfigDataSet GetPictureConfigInformation()
        {
            return LoadConfig((int)ConfigGroup.Picture);
        }

        public ConfigDataSet GetEmailConfigInformation()
        {
            return LoadConfig((int)ConfigurationGroup.Email);
        }

        /// <summary>
        /// The MNAPI settings as one row.
        /// </summary>
        public MNAPIConfigDataSet GetMNAPIConfigInformation()
        {
            MNAPIConfigDataSet ds = new MNAPIConfigDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text, MNAPI_SQL, ds,
                DataAccess.CreateParameter(Database, "@group", (int)ConfigGroup.MNAPI));
            return ds;
        }

        /// <summary>
        /// How the store e-mails the customer; no row if nothing is set.
        /// </summary>
        public EmailOptionDataSet GetEmailOptionInformation(int storeID, int customerID)
        {
            EmailOptionDataSet ds = new EmailOptionDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text, EMAIL_OPTION_SQL, ds,
                DataAccess.CreateParameter(Database, "@storeID", storeID),
                DataAccess.CreateParameter(Database, "@customerID", customerID));
            return ds;
        }

        private ConfigDataSet LoadConfig(int group)
        {
            ConfigDataSet ds = new ConfigDataSet();
            DataAccess.ExecuteDataset(Database, CommandType.Text, CONFIG_SQL, ds,
                DataAccess.CreateParameter(Database, "@group", group));
            return ds;
        }

        private void SetTicketPicture(MercuryDataTransaction tx, PictureDataSet.PICTURERow row)
        {
            if (row.INDV_ORG_TYP_CD == DataAccess.INDV_ORG_TYP_TICKET)
            {
                DataAccess.ExecuteNonQuery(tx, CommandType.Text, TICKET_PICTURE_SQL,
                    DataAccess.CreateParameter(Database, "@ticketID", row.INDV_ORG_ID));
            }
        }

        /// <summary>
        /// The pictures of every owner named in ds, one owner after another.
        /// </summary>
        private PictureDataSet ListOwners(PictureDataSet ds)
        {
            PictureDataSet pictures = new PictureDataSet();
            foreach (DataRow owner in ds.PICTURE.DefaultView.ToTable(true, "INDV_ORG_ID", "INDV_ORG_TYP_CD").Rows)
            {
                pictures.Merge(GetPictureList((int)owner["INDV_ORG_ID"], (string)owner["INDV_ORG_TYP_CD"]));
            }
            return pictures;
        }
    }
}
