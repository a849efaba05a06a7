/*
 * Records simulated trades and measures how far price moved against and in favour of each one, so
 * that stop-loss and take-profit distances can be derived from recent history. NewMMD opens a
 * record. UpdateMMD is fed each bar's high and low and only ever changes the newest record.
 * GetNewOrders averages distances over the last Period records. MAED holds the worst price seen
 * and MFED the best; both start at the entry price, and the record's status decides which of them
 * still move.
 */
using System;
using System.Collections.Generic;
using RalvaLia;

namespace DalraRel.Components
{
    public class MMD
    {
        /// <summary>
        /// Open tracks both extremes until a level is hit, and ClosedStop keeps tracking both.
        /// ClosedProfit tracks only MFED until price passes the recorded MAED. Locked freezes the
        /// record.
        /// </summary>
        private enum MMDStatusEnum
        {
            Open,
            ClosedStop,
            ClosedProfit,
            Locked,
        }

        struct MMDStruct
        {
            public PositionType PosType;
            public MMDStatusEnum MMDStatus;
            public double OrderEntry;           
            public double OrderStopLoss;
            public double OrderTakeProfit;
            public double MAED;
            public double MFED;          
        }

        public struct MMDOrders
        {
            public double StopLoss;
            public double TakeProfit;
        }

        private List<MMDStruct> _mmdList;

        /// <summary>
        /// Number of most recent records that GetNewOrders averages; the parameterless constructor
        /// sets it to 10.
        /// </summary>
        private int _period;
        public int Period
        {
            get
            {
                return _period;
            }
            set
            {
                _period = value;
            }
        }

        public MMD()
        {
            _mmdList = new List<MMDStruct>();
            _period = 10;            
        }

        public MMD(int Period)
        {
            _mmdList = new List<MMDStruct>();
            _period = Period;
        }

        public void NewMMD(double OrderEntry, double OrderStopLoss, double OrderTakeProfit)
        {
            MMDStruct MMD = new MMDStruct();
            MMD.MMDStatus = MMDStatusEnum.Open;
            MMD.OrderEntry = OrderEntry;
            MMD.OrderStopLoss = OrderStopLoss; 
            MMD.OrderTakeProfit = OrderTakeProfit;
            MMD.MAED = OrderEntry;
            MMD.MFED = OrderEntry;    
        
            // Direction comes from where the stop lies. A stop below entry means long, and a stop
            // equal to or above entry is treated as short.
            if (OrderEntry > OrderStopLoss)
                MMD.PosType = PositionType.Long;
            else
                MMD.PosType = PositionType.Short;

            _mmdList.Add(MMD);
        }

        public void UpdateMMD(double High, double Low)
        {            
            // Only the last record is updated, so earlier records stop changing once a new one is
            // added.
            int i = _mmdList.Count-1;
            
            // No MMD in the list
            if (i == -1)
            {
                return;
            }
   
            MMDStruct MMD = _mmdList[i];

            if (MMD.PosType == PositionType.Long)
            {
                switch (MMD.MMDStatus)
                {
                    case MMDStatusEnum.Open:
                        MMD.MAED = Math.Min(MMD.MAED, Low);
                        MMD.MFED = Math.Max(MMD.MFED, High);

                        if (High >= MMD.OrderTakeProfit)
                        {
                            MMD.MMDStatus = MMDStatusEnum.ClosedProfit;
                        }

                        // This test runs after the profit test, so a bar reaching both levels
                        // leaves the record ClosedStop.
                        if (Low <= MMD.OrderStopLoss)
                        {
                            MMD.MMDStatus = MMDStatusEnum.ClosedStop;
                        }
                        break;
                    case MMDStatusEnum.ClosedStop:
                        MMD.MAED = Math.Min(MMD.MAED, Low);
                        MMD.MFED = Math.Max(MMD.MFED, High);
                        break;
                    case MMDStatusEnum.ClosedProfit:
                        MMD.MFED = Math.Max(MMD.MFED, High);

                        // This holds only when Low is below MAED. MAED itself is not moved, and no
                        // case handles Locked, so the record stops changing from then on.
                        if (MMD.MAED>Math.Min(MMD.MAED, Low))
                        {
                            MMD.MMDStatus = MMDStatusEnum.Locked;
                        }
                        break;
                }
            }
            else
            {
                switch (MMD.MMDStatus)
                {
                    case MMDStatusEnum.Open:
                        MMD.MAED = Math.Max(MMD.MAED, High);
                        MMD.MFED = Math.Min(MMD.MFED, Low);

                        if (Low <= MMD.OrderTakeProfit)
                        {
                            MMD.MMDStatus = MMDStatusEnum.ClosedProfit;
                        }

                        if (High >= MMD.OrderStopLoss)
                        {
                            MMD.MMDStatus = MMDStatusEnum.ClosedStop;
                        }
                        break;
                    case MMDStatusEnum.ClosedStop:
                        MMD.MAED = Math.Max(MMD.MAED, High);
                        MMD.MFED = Math.Min(MMD.MFED, Low);
                        break;
                    case MMDStatusEnum.ClosedProfit:    
                        MMD.MFED = Math.Min(MMD.MFED, Low);

                        // Mirrors the long side: this holds only when High is above MAED, which
                        // then stays as it was.
                        if (MMD.MAED<Math.Max(MMD.MAED, High))
                        {
                            MMD.MMDStatus = MMDStatusEnum.Locked;
                        }
                        break;
                }
            }

            // MMD is a struct copy, so this write-back is what stores the changes.
            _mmdList[i] = MMD;
        }

        public MMDOrders GetNewOrders()
        {
            MMDOrders Orders = new MMDOrders();
            Orders.StopLoss = 0;
            Orders.TakeProfit = 0;

            // With fewer records than Period, only the records present are averaged.
            int n = Math.Min(_mmdList.Count, _period);

            // No MMD to average
            if (n == 0)
            {
                return Orders;
            }

            int i = _mmdList.Count-1;
            int m = i - n;

            // j runs from the newest record down to index Count - n, covering exactly n records.
            for (int j = i; j > m; j--)
            {
                if (_mmdList[j].PosType == PositionType.Long)
                {
                    // For longs, the stop distance is entry minus the lowest price and the profit
                    // distance is the highest price minus entry. For example, entry 100, MAED 98
                    // and MFED 105 add 2 and 5. Shorts mirror this, so both sums stay
                    // non-negative.
                    Orders.StopLoss += _mmdList[j].OrderEntry - _mmdList[j].MAED;
                    Orders.TakeProfit += _mmdList[j].MFED - _mmdList[j].OrderEntry;
                }
                else
                {
                    Orders.StopLoss += _mmdList[j].MAED - _mmdList[j].OrderEntry;
                    Orders.TakeProfit += _mmdList[j].OrderEntry - _mmdList[j].MFED;                   
                }                
            }

            // The sums are divided by the count used. For example, Period 10 and 2 trades with
            // stop distances summing to 5 gives 2.5.
            Orders.StopLoss = Orders.StopLoss / n;
            Orders.TakeProfit = Orders.TakeProfit / n;
 
            return Orders;
        }
    }
}
