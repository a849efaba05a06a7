/*
 * Describes a GET request for an account summary and turns its XML response into a list of Account
 * objects. The URL, method and query template come from overrides of OLTXRequest members.
 * ProcessCompletedRequest reads ResponseXml and keeps only open accounts whose type name starts
 * with BROKERAGE. It fills in net worth and margin status and sorts the list by account number.
 * GetUserInformation reads one field under the entitlement info of the same response.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace RalvaLia.DataProviders
{
    public class OLTXAccountListRequest : OLTXRequest
    {
        #region Properties

        public override string BaseUrl
        {
            get { return "https://accounts.example/ftgw/fbc/ofsummary/rest/summary"; }
        }

        public override string Method
        {
            get { return "GET"; }
        }

        public override string BaseTemplate
        {
            get { return "PRODUCT=ATP&amp;VERSION=@ATVersion@"; }
        }

        private List<Account> _accounts = new List<Account>();

        public List<Account> AccountList
        {
            get { return _accounts; }
            set { _accounts = value; }
        }
        #endregion Properties

        #region Public methods

        public string GetUserInformation(string tag)
        {
            // The tag is appended to a fixed path, so tag "x" reads
            // accountlist/person/entitlementInfo/x.
            return GetNodeValue("accountlist/person/entitlementInfo/" + tag);
        }

        public override void ProcessCompletedRequest()
        {
            // Clearing first means each call replaces the list instead of appending to it. If the
            // check below throws, the list is left empty.
            AccountList.Clear();

            XmlNodeList groups = ResponseXml.SelectNodes("accountlist/accountGroups/group");
            if (groups == null || groups.Count == 0)
            {
                throw new Exception("Response XML does not contain any account information.");
            }

            foreach (XmlNode groupNode in groups)
            {
                XmlNodeList accounts = groupNode.SelectNodes("accounts/account");
                foreach (XmlNode node in accounts)
                {
                    // Compares an upper-cased copy of the type name, so "Brokerage IRA" and
                    // "BROKERAGE" are both kept.
                    if (!GetNodeValue(node, "accountTypeName").ToUpper().StartsWith("BROKERAGE"))
                    {
                        continue;   // not supported
                    }
                    Account account = new Account();

                    account.AccountNumber = GetNodeValue(node, "number");

                    // See if this account has been closed
                    if (GetNodeValue(node, "accountIndicators/isClosed") == "true")
                    {
                        // Closed accounts are dropped after their number is read, so they never
                        // reach the list.
                        continue;
                    }

                    account.Description = GetNodeValue(node, "accountName");
                    string netWorthval = GetNodeValue(node, "netWorth");

                    try
                    {
                        // Invariant culture makes "1234.56" parse the same under any regional
                        // settings. A value that fails to parse is ignored, leaving NetWorth as
                        // the new Account set it.
                        account.NetWorth = Double.Parse(netWorthval, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch { }
                    //if there is no marginAgreement, this will evaluate to false

                    string marg = GetNodeValue(node, "accountIndicators/isMarginAgreementSigned");

                    //same node, different value is returned from a different endpoint. so try this if empty
                    if (marg != "true")
                        marg = GetNodeValue(node, "limitedMarginAccount");

                    // True when either node is exactly "true", case-sensitive. For example,
                    // isMarginAgreementSigned "false" with limitedMarginAccount "true" gives true.
                    account.HasMarginAgreement = (marg == "true");


                    AccountList.Add(account);
                }


            }

            // Sorts by string comparison, not numeric value, so account "100" comes before "20".
            // An account with a null number makes this throw NullReferenceException.
            AccountList.Sort(delegate (Account a, Account b)
            {
                return a.AccountNumber.CompareTo(b.AccountNumber);
            });
            return;
        }

        #endregion Public methods
    }// end OLTXAccountListRequest

}
